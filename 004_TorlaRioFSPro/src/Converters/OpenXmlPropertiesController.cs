/*
 * Reads and writes a Word document's custom string properties and the Template name in its
 * extended properties. The constructor indexes existing custom properties by name and records
 * their highest id. Setters then update an indexed property in place or append a new one with the
 * next id. Missing property parts are created only when a value is set. Getters return null when
 * the part or value is absent.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;

namespace TorlaRio.FSPro.Converters
{
    class OpenXmlPropertiesController
    {
        private const string StringFormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

        private WordprocessingDocument _document;
        private Dictionary<string, CustomDocumentProperty> _customPropertyMap = new Dictionary<string, CustomDocumentProperty>();
        /// <summary>
        /// Starting at 1 makes the first new property id at least 2, even when the document has no
        /// custom properties.
        /// </summary>
        private int _customPropertyMaxId = 1;

        public OpenXmlPropertiesController(WordprocessingDocument doc)
        {
            _document = doc;
            if (_document.CustomFilePropertiesPart != null && _document.CustomFilePropertiesPart.Properties != null)
            {
                foreach (var customProperty in _document.CustomFilePropertiesPart.Properties.Elements<CustomDocumentProperty>())
                {
                    // A document with two custom properties of the same name makes Add throw
                    // ArgumentException, so construction fails.
                    _customPropertyMaxId = Math.Max(_customPropertyMaxId, customProperty.PropertyId.Value);
                    _customPropertyMap.Add(customProperty.Name.Value, customProperty);
                }
            }
        }

        #region Custom Properties
        public string GetPropertyValue(string propertyName)
        {
            if (!_customPropertyMap.ContainsKey(propertyName)) return null;
            var existProperty = _customPropertyMap[propertyName];
            // Properties holding a non-string variant read as null.
            return existProperty.VTLPWSTR == null ? null : existProperty.VTLPWSTR.Text;
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (_customPropertyMap.ContainsKey(propertyName))
            {
                var existProperty = _customPropertyMap[propertyName];
                if (existProperty.VTLPWSTR == null)
                {
                    // Any value of another variant type is removed before the string child is
                    // added, so the property keeps one value.
                    existProperty.RemoveAllChildren();
                    existProperty.VTLPWSTR = new VTLPWSTR();
                }
                existProperty.VTLPWSTR.Text = propertyValue;
            }
            else
            {
                // The custom properties part and its root are created lazily, only when a new
                // property is first added.
                if (_document.CustomFilePropertiesPart == null) _document.AddCustomFilePropertiesPart();
                if (_document.CustomFilePropertiesPart.Properties == null) _document.CustomFilePropertiesPart.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();

                // Each new property is stamped with the fixed StringFormatId and given an id one
                // above the highest seen, via the pre-increment.
                var newProperty = new CustomDocumentProperty()
                {
                    Name = propertyName,
                    PropertyId = ++_customPropertyMaxId,
                    FormatId = StringFormatId,
                    VTLPWSTR = new VTLPWSTR() { Text = propertyValue }
                };

                // The new element goes into both the document tree and the name map, so later
                // reads and updates by name find it without rescanning the part.
                _document.CustomFilePropertiesPart.Properties.AppendChild(newProperty);
                _customPropertyMap.Add(propertyName, newProperty);
            }
        }
        #endregion

        public string GetTemplateName()
        {
            // Returns null if any level of the part, properties or Template chain is missing.
            if (_document.ExtendedFilePropertiesPart == null || _document.ExtendedFilePropertiesPart.Properties == null
                || _document.ExtendedFilePropertiesPart.Properties.Template == null) return null;

            return _document.ExtendedFilePropertiesPart.Properties.Template.Text;
        }

        public void SetTemplateName(string value)
        {
            // Each missing level of the chain is created in order so the Template text can always
            // be assigned.
            if (_document.ExtendedFilePropertiesPart == null) _document.AddExtendedFilePropertiesPart();
            if (_document.ExtendedFilePropertiesPart.Properties == null) _document.ExtendedFilePropertiesPart.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
            if (_document.ExtendedFilePropertiesPart.Properties.Template == null) _document.ExtendedFilePropertiesPart.Properties.Template = new Template();

            _document.ExtendedFilePropertiesPart.Properties.Template.Text = value;
        }
    }
}
