using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// New documents attached as DocState.AttachToDoc2020 attaches them after its licence check,
    /// which the refused licence never passes, and calls into the add-in's non-public members.
    /// </summary>
    internal static class WordContentSetup
    {
        public static RibbonHandler Handler => (RibbonHandler)Globals.Ribbon;

        /// <summary>A new document, attached, with the cursor at its start.</summary>
        public static Document NewAttached()
        {
            // The user's choice not to show the outline pane, a WinForms control that needs a display here
            Globals.Settings.HideOutlinPane = true;
            var doc = Globals.Application.Documents.Add();
            var state = DocManager.Active;
            typeof(DocState).GetField("_isAttached", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(state, true);
            state.Styles = new FSProStyles();
            Call(state, "AddVariableToDoc");
            var defaultFontSet = FontSetManager.GetDefault(FontSetManager.GetFontSets());
            state.Settings.FontSetName = Globals.Settings.DefaultFontSetName = defaultFontSet.Name ?? "Default";
            DocState.CopyStyles(state.Settings.FontSetName, defaultFontSet.NameAndSuffix);
            state.Styles.SetFontset(defaultFontSet);
            Call(state, "SaveSettings");
            state.FinalizeAttachment();
            return doc;
        }

        /// <summary>Calls a non-public method of the add-in, of an instance or, given a type, a static one.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            var type = target as System.Type ?? target.GetType();
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target is System.Type ? null : target, args);
        }
    }
}
