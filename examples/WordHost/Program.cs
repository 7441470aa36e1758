// The example host: plays Word's part for the FS Pro add-in and no more (see README, "Start").
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;

namespace WordHost
{
    /// <summary>
    /// Starts the stand-in Word with one document, loads the add-in as Word does (Startup, the
    /// ribbon XML, onLoad), presses the ribbon controls named on the command line, and prints the
    /// document's paragraphs with their styles. Like Word, it reports what an add-in call throws
    /// and goes on.
    /// </summary>
    internal static class Program
    {
        private const string AddinKey = @"Software\Microsoft\Office\Word\Addins\TorlaRio.FSPro.Word";

        private static object _ribbon;
        private static XDocument _customUI;

        /// <summary>This program's own output; the add-in sends the console to its log.</summary>
        private static readonly TextWriter Out = Console.Out;

        private static int Main(string[] args)
        {
            // The registration the add-in's installer leaves: the add-in finds its install folder
            // (this program's folder, where the build puts it and its Data) through it.
            var folder = Path.GetDirectoryName(typeof(TorlaRio.FSPro.Word.ThisAddIn).Assembly.Location);
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey))
                key.SetValue("Manifest", Path.Combine(folder, "TorlaRio.FSPro.Word.vsto") + "|vstolocal");

            var word = new Application();
            var doc = word.Documents.Add();

            IStartup addIn = new TorlaRio.FSPro.Word.ThisAddIn(new ApplicationFactory(word), null);
            Call("Initialize", () => addIn.Initialize());
            Call("RequestService(IRibbonExtensibility)", () => _ribbon = addIn.RequestService(typeof(IRibbonExtensibility).GUID));
            Call("GetCustomUI", () => _customUI = XDocument.Parse(((IRibbonExtensibility)_ribbon).GetCustomUI("Microsoft.Word.Document")));
            Call("Startup", () => addIn.FinishInitialization());
            if (_customUI == null) return 1;

            var onLoad = (string)_customUI.Root.Attribute("onLoad");
            Call(onLoad, () => Callback(onLoad, new RibbonUI()));

            foreach (var arg in args)
                Press(arg);

            Out.WriteLine("Document \"{0}\":", doc.Name);
            foreach (Paragraph p in doc.Paragraphs)
                Out.WriteLine("  [{0}] {1}", ((Style)p.get_Style())?.NameLocal, p.Range.Text.TrimEnd('\r').Replace('\a', '|'));

            Call("Shutdown", () => addIn.OnShutdown());
            return 0;
        }

        /// <summary>
        /// Presses a control as a user does: "id" for a button or toggle, "id=text" to type into a
        /// combo box; an id found only in a dynamic menu is pressed after that menu is opened.
        /// </summary>
        private static void Press(string arg)
        {
            var id = arg.Split('=')[0];
            var text = arg.Contains("=") ? arg.Substring(id.Length + 1) : string.Empty;
            var control = Find(_customUI.Root, id) ?? _customUI.Descendants().Where(x => x.Name.LocalName == "dynamicMenu")
                .Select(menu => Open(menu)).Select(content => content == null ? null : Find(content, id)).FirstOrDefault(x => x != null);
            if (control == null)
            {
                Out.WriteLine("{0}: no such control", id);
                return;
            }

            var ctrl = Control(control);
            var getEnabled = (string)control.Attribute("getEnabled");
            // As in Word, a control whose getEnabled fails keeps its default, enabled.
            if (getEnabled != null && !(Call(getEnabled + " " + id, () => (bool?)(bool)Callback(getEnabled, ctrl)) ?? true))
            {
                Out.WriteLine("{0}: disabled", id);
                return;
            }

            var kind = control.Name.LocalName;
            var onAction = (string)control.Attribute(kind == "comboBox" ? "onChange" : "onAction");
            Out.WriteLine("{0}: {1}", id, onAction);
            if (kind == "toggleButton" || kind == "checkBox")
            {
                var getPressed = (string)control.Attribute("getPressed");
                var pressed = getPressed != null && Call(getPressed, () => (bool)Callback(getPressed, ctrl));
                Call(onAction, () => Callback(onAction, ctrl, !pressed));
            }
            else if (kind == "comboBox")
                Call(onAction, () => Callback(onAction, ctrl, text));
            else if (kind == "gallery" || kind == "dropDown")
                Call(onAction, () => Callback(onAction, ctrl, string.Empty, 0));
            else
                Call(onAction, () => Callback(onAction, ctrl));
        }

        /// <summary>The items of a dynamic menu; a menu that fails to open has none.</summary>
        private static XElement Open(XElement menu)
        {
            try
            {
                return XDocument.Parse((string)Callback((string)menu.Attribute("getContent"), Control(menu))).Root;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XElement Find(XElement root, string id) =>
            root.DescendantsAndSelf().FirstOrDefault(x => (string)x.Attribute("id") == id);

        private static RibbonControl Control(XElement x) => new RibbonControl((string)x.Attribute("id"), (string)x.Attribute("tag"));

        /// <summary>Calls a callback by its name, as Office binds the names in the ribbon XML.</summary>
        private static object Callback(string name, params object[] args)
        {
            var method = _ribbon.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(_ribbon.GetType().Name, name);
            try
            {
                return method.Invoke(_ribbon, args);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static void Call(string what, System.Action call) => Call<object>(what, () => { call(); return null; });

        private static T Call<T>(string what, Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                Out.WriteLine("{0} failed: {1}: {2}", what, ex.GetType().Name, ex.Message);
                if (Environment.GetEnvironmentVariable("WORDHOST_TRACE") != null) Out.WriteLine(ex);
                return default(T);
            }
        }
    }
}
