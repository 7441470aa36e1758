using System;

namespace TorlaRio.Core.I18n
{
    /// <summary>
    /// Names the translation key of an enum member's display text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TKeyAttribute : Attribute
    {
        public TKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
