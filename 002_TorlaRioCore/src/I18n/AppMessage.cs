/*
 * Holds a keyed message text that can be replaced through ITranslatable and formatted with
 * arguments. Equality compares only the key, so two messages with the same key but different text
 * are equal. The == operator handles a null left side and then delegates to Equals. Each Format
 * overload uses Text as the format string, and Translation arguments print through ToString, which
 * returns their Text.
 */
using System;

namespace TorlaRio.Core.I18n
{
    public class AppMessage : ITranslatable
    {
        /// <summary>
        /// The message's identity. Equals compares only this, and it is readable only through
        /// ITranslatable.Key.
        /// </summary>
        private string key;

        public AppMessage(string key, string text)
        {
            this.key = key;
            this.Text = text;
        }

        public string Text { get; private set; }

        string ITranslatable.Key => key;

        /// <summary>
        /// The public setter is private, so this interface setter is how a translated text replaces
        /// the one given at construction.
        /// </summary>
        string ITranslatable.Text { get => Text; set => Text = value; }

        public static bool operator ==(AppMessage one, AppMessage other)
        {
            // Calling Equals on a null left side would throw, so null is handled here, and null ==
            // null is true.
            if (one is null)
                return other is null;
            return one.Equals(other);
        }

        public static bool operator !=(AppMessage one, AppMessage other)
        {
            return !(one == other);
        }

        public override bool Equals(object obj)
        {
            AppMessage amsg = obj as AppMessage;
            // The cast yields null for objects that are not AppMessage, so comparing with a string
            // or with null gives false.
            if (amsg is null)
                return false;
            return key == amsg.key;
        }

        public override string ToString()
        {
            return this.Text;
        }

        [Obsolete("Use Translation everywhere / figure a way to translate these / mark strings as numeric (version)")]
        public string Format(params string[] args)
        {
            return string.Format(this.Text, args);
        }

        /// <summary>
        /// Array covariance passes a Translation[] as object[], so each element becomes one
        /// numbered argument. For example, Text "{0} of {1}" with arguments whose Text is "a" and
        /// "b" gives "a of b".
        /// </summary>
        public string Format(Translation[] args)
        {
            return string.Format(this.Text, args);
        }
        public string Format(Translation arg0)
        {
            return string.Format(this.Text, arg0);
        }
        public string Format(Translation arg0, Translation arg1)
        {
            return string.Format(this.Text, arg0, arg1);
        }
        public string Format(Translation arg0, Translation arg1, Translation arg2)
        {
            return string.Format(this.Text, arg0, arg1, arg2);
        }
    }
}
