/*
 * Installs a Word add-in template and binds key combinations to macros in it, so that each
 * combination runs a macro named "RaiseFSPro5Shortcut" plus a key suffix. RegisterShortcuts finds
 * or adds the template, then RegisterCallbacks builds the Shortcut table; each Shortcut creates
 * its Word key binding when constructed and later calls a RibbonHandler method by reflection.
 * DoShortcut looks a Shortcut up by its readable key text, which is the text the generated macro
 * stubs pass. UnregisterShortcuts removes the template and every binding. With WriteOnly set, no
 * bindings are made and the VBA stubs are written to a file instead.
 */
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using static System.Environment;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Ribbon = TorlaRio.FSPro.Word.RibbonHandler;
using TableType = TorlaRio.FSPro.Store.FSProTable.TableType;

namespace TorlaRio.FSPro.Word.Elements
{
	public static class ShortcutKeys
	{
		/// <summary>
		/// Read inside each Shortcut constructor, so it must be set before RegisterCallbacks runs;
		/// when true no key bindings are created.
		/// </summary>
		public static bool WriteOnly = false;
		/// <summary>
		/// Non-null means the template is loaded; RegisterShortcuts returns early in that case, so
		/// registration happens only once until UnregisterShortcuts clears it.
		/// </summary>
		static AddIn ShortcutDoc;

		/// <summary>
		/// Arrow keys built from raw key codes; they are used only with the Ctrl+Alt constructor
		/// for promote and demote.
		/// </summary>
		const WdKey KeyLeftArrow = (WdKey)37;
		const WdKey KeyRightArrow = (WdKey)39;

		/// <summary>
		/// Keyed by KeyInfo.Readable; RegisterCallbacks replaces the whole dictionary and
		/// UnregisterCallbacks empties it.
		/// </summary>
		static Dictionary<string, Shortcut> Shortcuts = new Dictionary<string, Shortcut>();

		/// <summary>
		/// Sends keypad combinations to the macro of the matching digit combination, e.g. suffix
		/// "A_P_Numeric1" binds to "RaiseFSPro5ShortcutA_P_1"; WriteMacroCallbacks skips these
		/// suffixes so no duplicate Sub is generated.
		/// </summary>
		static Dictionary<string, string> Aliases = new Dictionary<string,string>
		{
			{"A_P_Numeric1", "A_P_1"},
			{"A_P_Numeric2", "A_P_2"},
			{"A_P_Numeric3", "A_P_3"},
			{"A_N_Numeric1", "A_N_1"},
			{"A_N_Numeric2", "A_N_2"},
			{"A_N_Numeric3", "A_N_3"},
		};
		/// <summary>
		/// Static and never reset here, so after one failed add, both RegisterShortcuts and
		/// UnregisterShortcuts do nothing for the rest of the session.
		/// </summary>
		static bool _installFailed = false;
		
		public static void RegisterShortcuts()
		{
			// Due to the flakey nature of WordAddins.
			if (_installFailed || ShortcutDoc != null) return;
			try
			{
				foreach (AddIn addIn in Globals.Application.AddIns)
				{
					if (addIn.Name == "Shortcuts.dotm")
					{
						ShortcutDoc = addIn;
						break;
					}
				}

				// Not already loaded, so the template is added from the Data folder under the
				// program files location.
				if (ShortcutDoc == null)
				{
					try //trying to actually load the shortcuts registration file
					{
						string path = StoreRegistry.ProgFilesFile(@"Data\Shortcuts.dotm", "Expected Shortcuts Macro file");
						ShortcutDoc = Globals.Application.AddIns.Add(path);
					}
					catch (Exception) //only if we were unable to add the shortcuts
					{
						// The warning appears only if it is not suppressed by the setting and the
						// active document is unprotected.
						if (!SystemSettings.Instance.GetSettingFlag("IgnoreShortcutWarnings"))
						{
							Document doc = Globals.GetActiveDocument();
							if (doc != null)
							{
								if (doc.ProtectionType == WdProtectionType.wdNoProtection)
								{
									DlgMessages.CouldNotAddShortcuts.Show();
								}
							}
						}
						_installFailed = true;
						return;
					}
				}

				// The template is installed before the bindings are made, because each binding
				// names a macro inside it.
				ShortcutDoc.Installed = true;
				RegisterCallbacks();
			}
			catch
			{
				if (!SystemSettings.Instance.GetSettingFlag("IgnoreShortcutWarnings")) DlgMessages.ShortcutsNotAvailable.Show();
			}
		}

		/// <summary>
		/// Order matters: uninstall, delete the add-in, clear every binding, then null ShortcutDoc
		/// so RegisterShortcuts can run again.
		/// </summary>
		public static void UnregisterShortcuts()
		{
			if (!_installFailed && ShortcutDoc != null)
			{
				ShortcutDoc.Installed = false;
				ShortcutDoc.Delete();
				UnregisterCallbacks();
				ShortcutDoc = null;
			}
		}

		/// <summary>
		/// arg is the readable key text, e.g. "Alt + N, M"; an unknown text shows a not-registered
		/// message instead of throwing.
		/// </summary>
		public static void DoShortcut(string arg)
		{
			Shortcut sc;
			if (Shortcuts.TryGetValue(arg, out sc))
			{
				sc.Invoke();
			}
			else
			{
				FSProMessages.ShortcutNotRegistered.Show(Translation.Literal(arg));
			}
		}

		/// <summary>
		/// Holds one combination in three forms: readable text (dictionary key and macro argument),
		/// method suffix (part of the macro name) and Word key code(s).
		/// </summary>
		class KeyInfo
		{
			public readonly string Readable;
			public readonly string MethodSuffix;
			public readonly int KeyCode;
			public readonly int? KeyCode2;
			static readonly Application app = Globals.Application;
			/// <summary>
			/// Ctrl or Ctrl+Alt plus one key; e.g. (wdKeyF1, "C") gives Readable "Ctrl + F1" and
			/// MethodSuffix "C_F1". Any other modifier string throws NotSupportedException.
			/// </summary>
			public KeyInfo(WdKey k1, string controlKeys)
			{
				string s1 = k1.ToString().Replace("wdKey", string.Empty);
				MethodSuffix = controlKeys + "_" + s1;

				if (controlKeys == "CA")
				{
					Readable = "Ctrl + Alt + " + s1;
					object alt = WdKey.wdKeyAlt;
					object key1 = k1;
					var a = Missing.Value;
					// BuildKeyCode takes up to four keys by ref; Missing.Value fills the unused
					// optional slots.
					KeyCode = app.BuildKeyCode(WdKey.wdKeyControl, ref alt, ref key1, ref a);
				}
				else if (controlKeys == "C")
				{
					Readable = "Ctrl + " + s1;
					object key1 = k1;
					var a = Missing.Value;
					KeyCode = app.BuildKeyCode(WdKey.wdKeyControl, ref key1, ref a, ref a);
				}
				else throw new NotSupportedException("Unknown controlkey combination " + controlKeys);
			}

			/// <summary>
			/// Without k2 this is Ctrl+Shift+k1, e.g. (L) gives "Ctrl + Shift + L" and "CS_L". With
			/// k2 it is the two-step sequence Alt+k1 then k2, e.g. (N, M) gives "Alt + N, M" and
			/// "A_N_M", with the second key in KeyCode2.
			/// </summary>
			public KeyInfo(WdKey k1, WdKey? k2 = null)
			{
				string s1 = k1.ToString().Replace("wdKey", string.Empty);
				string s2 = k2 != null ? k2.Value.ToString().Replace("wdKey", string.Empty) : string.Empty;
				Readable = (k2 != null ? "Alt" : "Ctrl + Shift") + " + " + s1;
				MethodSuffix = (k2 != null ? "A" : "CS") + "_" + s1;
				var a = Missing.Value;
				if (k2 != null)
				{
					Readable += ", " + s2;
					MethodSuffix += "_" + s2;
					object key1 = k1;
					KeyCode = app.BuildKeyCode(WdKey.wdKeyAlt, ref key1, ref a, ref a);
					KeyCode2 = app.BuildKeyCode(k2.Value, ref a, ref a, ref a);
				}
				else
				{
					object shift = WdKey.wdKeyShift;
					object key1 = k1;
					KeyCode = app.BuildKeyCode(WdKey.wdKeyControl, ref shift, ref key1, ref a);
				}
			}
		}

		/// <summary>
		/// Pairs a KeyInfo with a RibbonHandler method; the Word binding is made in the
		/// constructor.
		/// </summary>
		class Shortcut
		{
			static readonly KeyBindings list = Globals.Application.KeyBindings;
			public readonly KeyInfo Key;
			public readonly string CallbackName;
			readonly MethodInfo Callback;
			readonly object[] Args;
			readonly KeyBinding Binding;

			/// <summary>
			/// The expression is never compiled; only the name of the called method is taken and
			/// looked up on RibbonHandler, which is then invoked with arg as its single argument.
			/// So r =&gt; r.SetStyle(null) with StyleNames.BlockLabel runs SetStyle(BlockLabel).
			/// </summary>
			public Shortcut(KeyInfo key, Expression<Action<Ribbon>> callback, object arg)
				: this(key)
			{
				CallbackName = ((MethodCallExpression)callback.Body).Method.Name;
				Callback = typeof(Ribbon).GetMethod(CallbackName);
				Args = new object[] { arg };

				if (arg != null)
				{
					// The argument is added to CallbackName only for the comment in the generated
					// VBA.
					CallbackName += "(" + arg + ")";
				}
			}

			private Shortcut(KeyInfo key)
			{
				Key = key;

				// Single-step combinations pass Missing.Value so Word binds only the first key
				// code.
				object keyCode2Arg = key.KeyCode2 != null ? (object)key.KeyCode2.Value : Missing.Value;

				if (!WriteOnly)
				{
					// Aliased suffixes take the digit key's macro name; others use their own
					// suffix.
					string methodName = Aliases.ValueOrDefault(key.MethodSuffix, key.MethodSuffix);
					object missing = Missing.Value;
					Binding = list.Add(WdKeyCategory.wdKeyCategoryCommand, "RaiseFSPro5Shortcut" + methodName, key.KeyCode, ref keyCode2Arg, ref missing);
				}
			}

			public void Invoke()
			{
				// Calls the method on the live ribbon instance from Globals.Ribbon.
				Ribbon ribbon = (Ribbon)Globals.Ribbon;
				Callback.Invoke(ribbon, Args);
			}

			public void Deregister()
			{
				Binding.Clear();
			}
		}
		
		/// <summary>
		/// Constructing each Shortcut adds its Word binding at once. ToDictionary throws on a
		/// repeated Readable, so each combination may appear only once; keypad and digit entries
		/// differ in Readable, so both fit.
		/// </summary>
		static void RegisterCallbacks()
		{
			List<Shortcut> shortcuts = new List<Shortcut>
			{
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKeyM), r => r.BtnMap_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKeyB), r => r.BtnBlock_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyL), r => r.btnNewBlockLine_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyC, WdKey.wdKeyP), r => r.BtnContinues_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyC, WdKey.wdKeyA), r => r.BtnContinuesContinueAllPages_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyL), r => r.SetStyle(null), StyleNames.BlockLabel),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyB), r => r.SetStyle(null), StyleNames.BlockText),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKey1), r => r.SetStyle(null), StyleNames.BulletText1),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKey2), r => r.SetStyle(null), StyleNames.BulletText2),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKey3), r => r.SetStyle(null), StyleNames.BulletText3),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyNumeric1), r => r.SetStyle(null), StyleNames.BulletText1),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyNumeric2), r => r.SetStyle(null), StyleNames.BulletText2),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyNumeric3), r => r.SetStyle(null), StyleNames.BulletText3),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKey1), r => r.SetStyle(null), StyleNames.NumberedList1),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKey2), r => r.SetStyle(null), StyleNames.NumberedList2),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKey3), r => r.SetStyle(null), StyleNames.NumberedList3),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKeyNumeric1), r => r.SetStyle(null), StyleNames.NumberedList1),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKeyNumeric2), r => r.SetStyle(null), StyleNames.NumberedList2),
				new Shortcut(new KeyInfo(WdKey.wdKeyN, WdKey.wdKeyNumeric3), r => r.SetStyle(null), StyleNames.NumberedList3),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyN), r => r.SetStyle(null), StyleNames.NoteText),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyH), r => r.SetStyle(null), StyleNames.TableHeaderText),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyT), r => r.SetStyle(null), StyleNames.TableText),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyP), r => r.SetStyle(null), StyleNames.PartTitle),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyC), r => r.SetStyle(null), StyleNames.ChapterTitle),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyS), r => r.SetStyle(null), StyleNames.SectionTitle),
				new Shortcut(new KeyInfo(WdKey.wdKeyP, WdKey.wdKeyM), r => r.SetStyle(null), StyleNames.MapTitle),
				new Shortcut(new KeyInfo(WdKey.wdKeyN), r => r.SetStyle(null), StyleNames.Normal),
				new Shortcut(new KeyInfo(KeyLeftArrow, "CA"), r => r.BtnPromote_Click(null), null),
				new Shortcut(new KeyInfo(KeyRightArrow, "CA"), r => r.BtnDemote_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyP), r => r.CreateTable(null), TableType.OneColumnFirstRowBottom),
				new Shortcut(new KeyInfo(WdKey.wdKeyF), r => r.CreateTable(null), TableType.ThreeColumnFirstRowBottom),
				new Shortcut(new KeyInfo(WdKey.wdKeyS), r => r.CreateTable(null), TableType.ThreeColumnFirstRowTop),
				new Shortcut(new KeyInfo(WdKey.wdKeyA), r => r.CreateTable(null), TableType.SixColumnParagraph),
				new Shortcut(new KeyInfo(WdKey.wdKey5), r => r.CreateTable(null), TableType.OneColumnFirstRowTop),
				new Shortcut(new KeyInfo(WdKey.wdKey6), r => r.CreateTable(null), TableType.SevenColumnFirstRowTop),
				new Shortcut(new KeyInfo(WdKey.wdKeyR), r => r.BtnClassicTableInsertRow1_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyZ), r => r.BtnClassicTableDeleteRow_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKey2), r => r.CreateTable(null), TableType.OneColumnStandard),
				new Shortcut(new KeyInfo(WdKey.wdKey3), r => r.CreateTable(null), TableType.OneColumnFirstRowTopBottom),
				new Shortcut(new KeyInfo(WdKey.wdKey4), r => r.CreateTable(null), TableType.OneColumnFirstRowStandard),
				new Shortcut(new KeyInfo(WdKey.wdKeyO), r => r.CreateTable(null), TableType.OneColumnFirstRowOnlyTop),
				new Shortcut(new KeyInfo(WdKey.wdKeyU, WdKey.wdKeyC), r => r.BtnTOC_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyU, WdKey.wdKeyT), r => r.btnTableUpdateTSP_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyU, WdKey.wdKeyA), r => r.btnTableUpdateAllTSP_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyD, WdKey.wdKeyM), r => r.btnDeleteMap_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyD, WdKey.wdKeyB), r => r.btnDeleteBlock_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyD, WdKey.wdKeyT), r => r.btnClassicDeleteTable_Click(null), null),
				new Shortcut(new KeyInfo(WdKey.wdKeyF1, "C"), r => r.BtnHelp_Click(null), null),
			};

			Shortcuts = shortcuts.ToDictionary(x => x.Key.Readable, x => x);

			if (WriteOnly && StoreRegistry.SolnRootExists)
			{
				WriteMacroCallbacks();
			}
		}

		static void WriteMacroCallbacks()
		{
			// Writes one VBA Sub per non-aliased suffix, e.g. Sub RaiseFSPro5ShortcutA_N_M()
			// calling RaiseFSPro5Shortcut("Alt + N, M") with 'BtnMap_Click as a trailing comment.
			var sb = new StringBuilder("'This is auto generated from ShortcutKeys.cs").AppendLine().AppendLine();
			foreach (var kvp in Shortcuts)
			{
				KeyInfo ki = kvp.Value.Key;
				if (Aliases.ContainsKey(ki.MethodSuffix))
				{
					continue;
				}

				sb.AppendFormat("Sub RaiseFSPro5Shortcut{1}(){0}    RaiseFSPro5Shortcut(\"{2}\") '{3}{0}End Sub{0}{0}", NewLine, ki.MethodSuffix, ki.Readable, kvp.Value.CallbackName);
			}
			// The file is overwritten on each run.
			string filePath = @"o:\Data\Shortcuts cb.vb";
			File.WriteAllText(filePath, sb.ToString());
		}
		
		/// <summary>
		/// Clears each Word binding and then the dictionary, so DoShortcut afterwards reports every
		/// key as not registered.
		/// </summary>
		static void UnregisterCallbacks()
		{
			foreach (var kvp in Shortcuts)
			{
				kvp.Value.Deregister();
			}
			Shortcuts.Clear();
		}
	}
}
