/*
 * Wraps a TranslationInfo as a button entry that fires a fixed "OnLanguageChangeClicked" callback
 * and uses the language code as its Id, so that Selected can mark the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Word
{
    internal class ButtonItem
    {
        public ButtonItem(TranslationInfo f)
        {
            Id = f.Language.Code;
            Label = f.LocalName;
            OnActionCallBack = "OnLanguageChangeClicked";
            UpdateSelected();
        }
        public ButtonItem()
        {
        }

        public string Id { get; set; }
        public string Label { get; set; }
        public string OnActionCallBack { get; set; }
        public bool Selected { get; set; }
        public string Image { get; set; }
        public string Tag { get; set; }

        public string GetLabel { get; set; }

        public static ButtonItem[] FromList(List<TranslationInfo> list)
        {
            return list.Select(x => new ButtonItem(x)).ToArray();
        }

        public void UpdateSelected()
        {
            // Selected is only refreshed here and in the TranslationInfo constructor, so call this
            // again after the current language changes; the comparison is ordinal and
            // case-sensitive.
            Selected = TranslationHelper.Current.Code.Equals(Id);
        }
    }
}
