/*
 * Defines the UI texts of FS Pro as static Translation fields. Each one comes from
 * Translation.Create with a key and default English text. Unlike the message classes, the key is
 * passed as written, with no prefix added here. The class derives from Translation, so these
 * fields and instances share that base type.
 */
using TorlaRio.Core.I18n;
using System;

namespace TorlaRio.FSPro
{
	/// <summary>
	/// System messages appearing in the UI.
	/// </summary>
	public class Translations : TorlaRio.Core.I18n.Translation
	{
		/// <summary>
		/// Has no body; the static fields work without any instance.
		/// </summary>
		public Translations()
		{
		}

		/// <summary>
		/// AllDocumentFiles and AllStylesheets are plain labels, kept separate from the style set
		/// labels further down.
		/// </summary>
		public static readonly Translation AllDocumentFiles = Translation.Create("AllDocumentFiles", "All Document Files");
		public static readonly Translation AllStylesheets = Translation.Create("AllStylesheets", "All Stylesheets");
		/// <summary>
		/// Context.GetFriendlyName appends a space and the table level to this text, for example
		/// "at Table Level 2".
		/// </summary>
		public static readonly Translation AtTableLevel = Translation.Create("AtTableLevel", "at Table Level");
		public static readonly Translation Block = Translation.Create("Block", "Block");
		public static readonly Translation BlockLabel = Translation.Create("BlockLabel", "Block Label");
		public static readonly Translation Contents = Translation.Create("Contents", "Contents");
		/// <summary>
		/// Continued and ContinuedOnNextPage are separate keys, so each can be translated on its
		/// own.
		/// </summary>
		public static readonly Translation Continued = Translation.Create("Continued", "continued");
		public static readonly Translation ContinuedOnNextPage = Translation.Create("ContinuedOnNextPage", "Continued on next page");
		/// <summary>
		/// The text is "Copy of" with no trailing space, so any separator must be added where the
		/// text is joined.
		/// </summary>
		public static readonly Translation CopyOf = Translation.Create("CopyOf", "Copy of");
		/// <summary>
		/// The text ends in a colon, so a value is expected to follow it.
		/// </summary>
		public static readonly Translation CurrentVersion = Translation.Create("CurrentVersion", "Current Version:");
		public static readonly Translation CustomStyle = Translation.Create("CustomStyle", "Custom Style");
		public static readonly Translation Default = Translation.Create("Default", "Default");
		public static readonly Translation Header = Translation.Create("Header", "Header");
		/// <summary>
		/// InBlock and OutsideBlock are the other two results of Context.GetFriendlyName when the
		/// table level is not above 1.
		/// </summary>
		public static readonly Translation InBlock = Translation.Create("InBlock", "in Block");
		public static readonly Translation Introduction = Translation.Create("Introduction", "Introduction");
		/// <summary>
		/// The key OverviewProperties maps to the text "Properties", while Overview below keeps the
		/// text "Overview", so the two can't be swapped by key.
		/// </summary>
		public static readonly Translation OverviewProperties = Translation.Create("OverviewProperties", "Properties");
		public static readonly Translation MapTitle = Translation.Create("MapTitle", "Map Title");
		public static readonly Translation Outline = Translation.Create("Outline", "Outline");
		public static readonly Translation OutsideBlock = Translation.Create("OutsideBlock", "outside Block");
		public static readonly Translation Overview = Translation.Create("Overview", "Overview");
		public static readonly Translation PublishTo = Translation.Create("PublishTo", "Publish to");
		public static readonly Translation Table = Translation.Create("Table", "Table");
		public static readonly Translation TableDescriptionNew = Translation.Create("TableDescriptionNew", "Description of new table");
		public static readonly Translation TOCTitle = Translation.Create("TOCTitle", "TOC Title");
		/// <summary>
		/// The labels from here to ActiveStyleSetReapplyLabel are named for style set actions:
		/// edit, rename, set or show default, duplicate, delete, apply to the document and
		/// re-apply.
		/// </summary>
		public static readonly Translation EditStyleSetLabel = Translation.Create("EditStyleSetLabel", "Edit Style Set");
		public static readonly Translation RenameStyleSetLabel = Translation.Create("RenameStyleSetLabel", "Rename Style Set");
		public static readonly Translation SetAsDefaultLabel = Translation.Create("SetAsDefaultLabel", "Set as Default");
		public static readonly Translation ThisIsTheDefaultLabel = Translation.Create("ThisIsTheDefaultLabel", "This is the Default");
		public static readonly Translation DuplicateStyleSetLabel = Translation.Create("DuplicateStyleSetLabel", "Duplicate Style Set");
		public static readonly Translation DeleteStyleSetLabel = Translation.Create("DeleteStyleSetLabel", "Delete Style Set");
        public static readonly Translation ApplyToDocumentLabel = Translation.Create("ApplyToDocumentLabel", "Apply to Document");
        public static readonly Translation ActiveStyleSetReapplyLabel = Translation.Create("ActiveStyleSetReapplyLabel", "Re-apply");

		/// <summary>
		/// FieldIsEmpty, SpecifiedNameAlreadyExists and ContainsInvalidCharacters are short fixed
		/// texts without placeholders.
		/// </summary>
		public static readonly Translation FieldIsEmpty = Translation.Create("FieldIsEmpty", "Field is empty");
		public static readonly Translation SpecifiedNameAlreadyExists = Translation.Create("SpecifiedNameAlreadyExists", "Specified name already exists");
		public static readonly Translation ContainsInvalidCharacters = Translation.Create("ContainsInvalidCharacters", "Contains invalid characters");
	}
}
