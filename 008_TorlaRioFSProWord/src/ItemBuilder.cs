/*
 * Produces Office custom-UI menu XML from button descriptions: BuildMenuItems makes one namespaced
 * button element per item, and BuildMenu wraps those in a menu element and serializes it to a
 * string.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorlaRio.FSPro.Word
{
    internal static class ItemBuilder
    {
        public static List<XElement> BuildMenuItems(params ButtonItem[] items)
        {
            var customNamespace = XNamespace.Get("http://schemas.microsoft.com/office/2006/01/customui");
            var menuItems = new List<XElement>();

            foreach (var item in items)
            {
                var button = new XElement(customNamespace + "button");
                // SetAttributeValue removes or omits an attribute whose value is null, so a null
                // Id or callback simply leaves that attribute out.
                button.SetAttributeValue("id", item.Id);
                // A non-blank GetLabel wins and sets the callback attribute; otherwise the fixed
                // Label is written.
                if (string.IsNullOrWhiteSpace(item.GetLabel))
                {
                    button.SetAttributeValue("label", item.Label);
                }
                else
                {
                    button.SetAttributeValue("getLabel", item.GetLabel);
                }
                button.SetAttributeValue("onAction", item.OnActionCallBack);
                // An explicit Image wins; without one, a selected item shows checkbox_blue and any
                // other item shows none.
                button.SetAttributeValue("image", (!string.IsNullOrEmpty(item.Image)) ? item.Image : (item.Selected) ? "checkbox_blue" : "none");
                // Every button gets the same screentip and supertip callback names.
                button.SetAttributeValue("getScreentip", "GetTranslatedScreentip");
                button.SetAttributeValue("getSupertip", "GetTranslatedSupertip");
                if (!string.IsNullOrEmpty(item.Tag))
                {
                    button.SetAttributeValue("tag", item.Tag);
                }
                menuItems.Add(button);
            }

            return menuItems;
        }

        public static string BuildMenu(params ButtonItem[] items)
        {
            var customNamespace = XNamespace.Get("http://schemas.microsoft.com/office/2006/01/customui");

            var menuItems = BuildMenuItems(items);

            XDocument x = new XDocument(
                  new XElement(
                      customNamespace + "menu",
                        menuItems.ToArray()
                  )
               );

            return x.ToString();
        }
    }
}
