/*
 * Replaces user-visible text in WPF windows and user controls with translations looked up through
 * TranslationHelper, using keys of the form "Controls.<owner type name>.<element name>". The
 * public entry points build that prefix from the window or user control type and hand an element
 * to Recurse. Recurse translates content, headers, text blocks and data grid column headers, then
 * descends through tab items or visual children. Content that is itself an element is also walked
 * by TryTranslate. When TranslationStore is set, content and run keys are recorded there with
 * their text.
 */
using TorlaRio.Core.I18n;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TorlaRio.Core.UI
{
    public static class UITranslator
    {
        /// <summary>
        /// Optional, and while it is null no keys are recorded.
        /// </summary>
        public static TranslationStore TranslationStore { get; set; }

        public static void TranslateWindow(Window window)
        {
            string windowType = Translate(window);

            // The title key is "Windows." plus the window Name, or plus the type name when Name is
            // empty. An unnamed window of type OptionsWindow gives "Windows.OptionsWindow", and
            // one named opts gives "Windows.opts".
            TryTranslate(window
                , "Windows." + (window.Name == string.Empty ? windowType : string.Empty)
                , x => x.Title);
        }

        public static void TranslateWindowControl(Window window, FrameworkElement el)
        {
            TranslateControl(window, el);
        }

        public static void TranslateWindowControl(Window window, Run el)
        {
            TranslateRun(window, el);
        }

        public static void TranslateText(Window window, TextBlock el)
        {
            var prefix = "Controls." + window.GetType().Name + ".";

            TryTranslate(el, prefix, x => x.Text);
        }

        public static void TranslateUC(UserControl window)
        {
            Translate(window);
        }

        public static void TranslateUCControl(UserControl window, FrameworkElement el)
        {
            TranslateControl(window, el);
        }

        public static void TranslateUCControl(UserControl window, Run el)
        {
            TranslateRun(window, el);
        }

        public static void Translate(Window window, Hyperlink hyperlink)
        {
            if (hyperlink == null)
                return;
            // Only the first Run is translated, under the key Controls.<window type>.<hyperlink
            // name>.
            var run = hyperlink.Inlines.OfType<Run>().FirstOrDefault();

            if (run != null)
                run.Text = TranslationHelper.GetTranslation(string.Format("Controls.{0}.{1}", window.GetType().Name, hyperlink.Name), run.Text);
        }

        public static string GetTranslatedMessage(Window window, FrameworkElement control, string subKey, string text)
        {
            // Builds a key one level below the control. For example, window type Main, control
            // btnSave and subKey Confirm give "Controls.Main.btnSave.Confirm".
            return TranslationHelper.GetTranslation(string.Format("Controls.{0}.{1}.{2}", window.GetType().Name, control.Name, subKey), text);
        }

        private static string Translate(ContentControl window)
        {
            var windowType = window.GetType().Name;

            Recurse(window, "Controls." + windowType + ".");

            return windowType;
        }

        private static void TranslateControl(ContentControl window, FrameworkElement el)
        {
            var windowType = window.GetType().Name;

            Recurse(el, "Controls." + windowType + ".");
        }

        private static void TranslateRun(ContentControl window, Run el)
        {
            var prefix = "Controls." + window.GetType().Name + ".";
            var key = prefix + el.Name;
            // Stores the translated text, whereas the content path stores the source text.
            el.Text = TranslationHelper.GetTranslation(key, el.Text, null);

            if (TranslationStore != null)
            {
                TranslationStore.Add(key, el.Text);
            }
        }

        private static void Recurse(DependencyObject parent, string prefix)
        {
            // Content is tried first for every element. The header, text block and grid checks are
            // exclusive, and each runs only if the one before it returned false.
            TryTranslate(parent as ContentControl, prefix, x => x.Content);
            if (!TryTranslate(parent as HeaderedContentControl, prefix))
                if (!TryTranslate(parent as TextBlock, prefix))
                    TryTranslate(parent as DataGrid, prefix);

            // Walking Items reaches every TabItem, not only the part the visual tree currently
            // holds.
            if (parent is TabControl)
            {
                foreach (DependencyObject item in ((TabControl)parent).Items.OfType<DependencyObject>())
                {
                    Recurse(item, prefix);
                }
            }
            else
            {
                var childCount = VisualTreeHelper.GetChildrenCount(parent);

                for (var i = 0; i < childCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    Recurse(child, prefix);
                }
            }
        }

        private static bool TryTranslate(HeaderedContentControl headeredControl, string prefix)
        {
            // Returning false for a non-string header lets Recurse try the next check.
            if (headeredControl == null || headeredControl.Name == null || !(headeredControl.Header is string))
                return false;


            headeredControl.Header = TranslationHelper.GetTranslation
                (
                  prefix + headeredControl.Name
                , headeredControl.Header as string
                );

            return true;
        }

        private static bool TryTranslate(TextBlock textBlock, string prefix)
        {
            if (textBlock == null || string.IsNullOrWhiteSpace(textBlock.Name))
                return false;

            textBlock.Text = TranslationHelper.GetTranslation(prefix + textBlock.Name, textBlock.Text);

            return true;
        }

        private static void TryTranslate(DataGrid grid, string prefix)
        {
            if (grid == null)
                return;

            // Column keys use the header text, not a name: grid orders with header Date under the
            // prefix Controls.Main. gives "Controls.Main.orders.Columns.Date". Each header must be
            // a string or null, since the cast requires it.
            prefix = prefix + grid.Name + ".Columns.";

            foreach (DataGridColumn column in grid.Columns)
            {
                var content = (string)column.Header;
                var key = prefix + content;
                column.Header = TranslationHelper.GetTranslation(key, content, null);
            }
        }

        private static bool TryTranslate<T>(T ctl,
            string prefix,
            Expression<Func<T, object>> contentOf)
            where T : FrameworkElement
        {
            if (ctl == null)
                return false;

            // The expression must be a plain property access such as x => x.Content. The property
            // is then read and written through reflection.
            var pi = (PropertyInfo)((MemberExpression)contentOf.Body).Member;
            var value = pi.GetValue(ctl, null);

            var str = value as string;
            if (str == null)
            {
                // This property does not contain any UserText assume we need to go deeper looking for User
                // text and try again.
                var dp = value as DependencyObject;
                if (dp != null)
                {
                    Recurse(dp, prefix);
                }

                return true;
            }

            var key = prefix + ctl.Name;
            var commKey = "Common.Controls." + ctl.Name;
            // Passes a shared key, Common.Controls.<name>, beside the window-specific key and the
            // current text.
            pi.SetValue(ctl, TranslationHelper.GetTranslation(key, str, commKey), null);

            TryTranslateTooltip(prefix, ctl);

            if (TranslationStore != null)
            {
                // Records the original text, which was read before the property was overwritten.
                TranslationStore.Add(key, str);
            }

            return true;
        }

        private static void TryTranslateTooltip(string prefix, FrameworkElement ctl)
        {
            if (ctl.ToolTip == null)
                return;

            // A non-string tooltip is skipped, since only string tooltips can be translated.
            if (!(ctl.ToolTip is string))
                return;

            var str = (string)ctl.ToolTip;
            // Tooltip keys add ".Tooltip" to the control key, giving for example
            // Controls.Main.btnSave.Tooltip.
            var key = prefix + ctl.Name + ".Tooltip";
            var commKey = "Common.Controls." + ctl.Name + ".Tooltip";

            ctl.ToolTip = TranslationHelper.GetTranslation(key, str, commKey);
        }
    }
}
