/*
 * Finds where wizard documents and their PNG previews live on disk, choosing a folder by each
 * document's kind (imported, built-in or custom) and by language. The static constructor fixes the
 * built-in and custom root folders once. Path lookups probe candidate folders in order through
 * FolderOf and IfExists: the current language first, then its base language. For documents only, a
 * final fallback is chosen by DontDefaultToUS. Other helpers build a new document record from a
 * file, copy files into the custom folder and filter templates by the current language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Domain
{
	public class WizardManager
	{
		public const string FolderName = "Wizard Docs";

		public static readonly string WizardDocsPath;

		public static readonly string CustomWizardDocsPath;

		static WizardManager()
		{
			// Built-in documents sit in per-language subfolders of this root, as FolderOf shows.
			WizardManager.WizardDocsPath = StoreRegistry.ProgFilesFol("Data\\Wizard Docs", FolderName);
			WizardManager.CustomWizardDocsPath = StoreRegistry.FolderOf(StoreLocation.Local, new string[]
			{
				FolderName
			});
		}

		/// <summary>
		/// When false, an unresolved document falls back to the US English folder; when true, to
		/// the current translation's folder. Either fallback path may not exist.
		/// </summary>
		public static bool DontDefaultToUS { get; set; }

		public static string GetDocPathOf(WizardDoc doc)
		{
			if (doc == null)
			{
				return null;
			}
			WizardDoc.Translation currentTranslation = doc.CurrentTranslation;
			string str = WizardManager.FolderOf(doc, currentTranslation);
			string str2 = (TranslationHelper.BaseOfCurrent != null) ? WizardManager.FolderOf(doc, TranslationHelper.BaseOfCurrent) : string.Empty;
			string folder = WizardManager.FolderOf(doc, Languages.EnglishUS);
			// The current-language folder is probed for the name with "x" appended first, so
			// "Guide.doc" tries "Guide.docx" and then "Guide.doc". The base-language folder is
			// probed only with the plain name.
			string text = WizardManager.IfExists(str, doc.FileName + "x") ?? WizardManager.IfExists(str, doc.FileName);
			if (text == null && str2.Length > 0)
			{
				text = WizardManager.IfExists(str2, doc.FileName);
			}
			if (!WizardManager.DontDefaultToUS)
			{
				return text ?? Path.Combine(folder, doc.FileName);
			}
			return text ?? Path.Combine(str, doc.FileName);
		}

		public static string GetPreviewPathOf(WizardDoc doc)
		{
			if (doc == null)
			{
				return null;
			}
			WizardDoc.Translation currentTranslation = doc.CurrentTranslation;
			string str = WizardManager.FolderOf(doc, currentTranslation);
			string str2 = (TranslationHelper.BaseOfCurrent != null) ? WizardManager.FolderOf(doc, TranslationHelper.BaseOfCurrent) : string.Empty;
			// For example, "Guide.doc" gives "Guide.png". If neither folder has the preview, null
			// is returned, with no US English fallback.
			string str3 = Path.GetFileNameWithoutExtension(doc.FileName) + ".png";
			string text = WizardManager.IfExists(str, str3);
			if (text == null)
			{
				text = WizardManager.IfExists(str2, str3);
			}
			return text;
		}

		public static WizardDoc AddNewDoc(string path)
		{
			string fileName = Path.GetFileName(path);
			WizardDoc wizardDoc = new WizardDoc();
			wizardDoc.Name = Path.GetFileNameWithoutExtension(fileName);
			wizardDoc.FileName = fileName;
			wizardDoc.Translations = new List<WizardDoc.Translation>();
            var trans = new WizardDoc.Translation();
            trans.Name = Path.GetFileNameWithoutExtension(fileName);
            trans.Description = "Added on " + DateTime.Now.ToLongDateString();
            wizardDoc.Translations.Add(trans);
			return wizardDoc;
		}

		public static void CopyFileToCustomWizardDocsPath(string path, string fileName)
		{
			string extension = Path.GetExtension(path);
			string fileName2 = fileName + extension;
			string path2 = WizardManager.CustomWizardDocsPath + fileName2;
			// File.Copy without overwrite throws when the target exists, so any existing copy is
			// deleted first.
			if (File.Exists(path2))
			{
				File.Delete(path2);
			}
			File.Copy(path, path2);
		}

		public static List<WizardDoc> GetCurrentDocs(List<WizardDoc> list = null)
		{
			string lang = TranslationHelper.Current.LegacyCode;
			if (list == null)
			{
				list = SettingsManager.GetTemplates();
			}
			// Non-built-in documents are always kept; built-in ones are kept only if a translation
			// matches the current legacy language code.
			list = list.FindAll((WizardDoc x) => !x.IsBuiltin || x.Translations.Any((WizardDoc.Translation y) => y.LanguageCode == lang));
			return list;
		}

		private static string FolderOf(WizardDoc doc, WizardDoc.Translation item)
		{
			return WizardManager.FolderOf(doc, item.LanguageCode);
		}

		private static string FolderOf(WizardDoc doc, Language item)
		{
			return WizardManager.FolderOf(doc, item.LegacyCode);
		}

		private static string FolderOf(WizardDoc doc, string code)
		{
			// The imported check comes before the built-in one, and custom documents share one
			// folder whatever the code.
			if (doc.IsImported)
			{
				return SettingsManager.SubfolderOf(doc, WizardManager.FolderName);
			}
			if (doc.IsBuiltin)
			{
				return Path.Combine(WizardManager.WizardDocsPath, code);
			}
			return WizardManager.CustomWizardDocsPath;
		}

		/// <summary>
		/// Returns null for an empty folder or a missing file, which lets callers chain lookups
		/// with ??.
		/// </summary>
		private static string IfExists(string fol, string file)
		{
			if (string.IsNullOrEmpty(fol))
			{
				return null;
			}
			string path = Path.Combine(fol, file);
			if (File.Exists(path))
			{
				return path;
			}
			return null;
		}
	}
}
