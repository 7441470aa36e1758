/*
 * Holds a translatable message-box definition and shows it through the static showMsg delegate.
 * Each Show overload formats Text with the Text of up to four Translation arguments, then
 * ShowPrivate passes the result, the caption looked up through Translation.Caption, and the stored
 * buttons and icon to showMsg. showMsg is null until assigned, so it must be set before any Show
 * call.
 */
using TorlaRio.Core.Helpers;
using System;

namespace TorlaRio.Core.I18n
{
    public class DialogMsg : ITranslatable
    {
        public readonly string Caption;

        private readonly ButtonType Buttons;
        private readonly IconType Icon;

        private readonly string key;

        public enum DialogResult
        {
            None = 0,
            OK = 1,
            Cancel = 2,
            Yes = 6,
            No = 7,
        }

        public enum ButtonType
        {
            OK = 0,
            OKCancel = 1,
            YesNo = 4,
            YesNoCancel = 3,
        }

        public enum IconType
        {
            Error = 0,
            Exclamation = 1,
            Question = 2,
            Stop = 3,
            Information = 4,
        }

        /// <summary>
        /// Display function supplied by the host. It takes the message text, caption, buttons and
        /// icon, and returns a DialogResult.
        /// </summary>
        public static Func<string, string, ButtonType, IconType, DialogResult> showMsg
        {
            get;
            set;
        }

        public DialogMsg(string key, string text, string caption, ButtonType buttons, IconType icon)
        {
            this.key = key;
            Text = text;

            Caption = caption;
            Buttons = buttons;
            Icon = icon;

        }

        public string Text { get; private set; }

        /// <summary>
        /// The key is exposed only through ITranslatable. The interface's Text setter lets
        /// TranslationHelper overwrite the text with a translation.
        /// </summary>
        string ITranslatable.Key
        {
            get { return key; }
        }

        string ITranslatable.Text
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public DialogResult Show()
        {
            return ShowPrivate(Text);
        }

        public DialogResult Show(Translation arg0)
        {
            // Example: Text "Delete {0}?" with arg0.Text "File" shows "Delete File?".
            return ShowPrivate(string.Format(Text, arg0.Text));
        }

        public DialogResult Show(Translation arg0, Translation arg1)
        {
            return ShowPrivate(string.Format(Text, arg0.Text, arg1.Text));
        }

        public DialogResult Show(Translation arg0, Translation arg1, Translation arg2)
        {
            return ShowPrivate(string.Format(Text, arg0.Text, arg1.Text, arg2.Text));
        }

        public DialogResult Show(Translation arg0, Translation arg1, Translation arg2, Translation arg3)
        {
            return ShowPrivate(string.Format(Text, arg0.Text, arg1.Text, arg2.Text, arg3.Text));
        }

        private DialogResult ShowPrivate(string text)
        {
            return showMsg(text, Translation.Caption(this).Text, Buttons, Icon);
        }
    }
}
