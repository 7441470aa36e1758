/*
 * Finds which document properties a Word document's fields refer to, lets the user edit those
 * values in a dialog, writes them back, and inserts new property fields. GetUsedProperties
 * serializes a range to Open XML, then ProcessElement walks the body, header and footer elements
 * and collects the names used by DOCPROPERTY fields and by dedicated built-in fields.
 * UpdateCustomFields turns those names into proxies for CustomPropertiesWindow and writes
 * confirmed values back through each proxy's Tag, which holds the live DocumentProperty.
 * GetUsedFields returns the collected names as an opaque object, and a later
 * UpdateCustomFields(Range, object) call compares against that object and extends it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.Core.UI;
using System.Windows;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.Core;
using TorlaRio.Core.I18n;
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using FormsDialogResult = System.Windows.Forms.DialogResult;
using TorlaRio.FSPro.Domain;
using System.Web;
using Document = Microsoft.Office.Interop.Word.Document;

namespace TorlaRio.FSPro.Word.Domain
{
    class CustomPropertyController
    {
        /// <summary>
        /// Custom properties with these names never appear in the list built by InsertCustomField,
        /// so the user can neither pick nor delete them there.
        /// </summary>
        static HashSet<string> _excludedPropNames = new HashSet<string>()
        {
            "FSProSettings",
            "FSProVersion",
            "FSProConversion"
        };

        /// <summary>
        /// Update custom fields. Show dialog to select custom properties.
        /// If doc has no property fields and warnIfNone = true show warning
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="warnIfNone"></param>
        public void UpdateCustomFields(Document doc, bool warnIfNone)
        {
            // A null set of determined fields makes the private overload parse the whole main
            // content itself.
            UpdateCustomFields(doc, warnIfNone, null);
        }

        private void UpdateCustomFields(Document doc, bool warnIfNone, UsedFields determinedFields)
        {
            // Built-in and custom properties are both keyed through UpperStringEqualityComparer,
            // so names parsed from field codes are matched the same way in each dictionary;
            // ToDictionary throws if two names collide under that comparer.
            var builtIns = InitbuiltInProperties(doc);
            DocumentProperties customInDoc = (DocumentProperties)doc.CustomDocumentProperties;
            var customProperties = customInDoc.OfType<DocumentProperty>().ToDictionary(dp => dp.Name, new UpperStringEqualityComparer());
            // When the caller passes a set from UpdateCustomFields(Range, object), the document is
            // not parsed again.
            var usedFields = determinedFields ?? GetUsedProperties(doc.Content, builtIns);

            if (usedFields.BuiltInProperties.Count == 0 && usedFields.CustomProperties.Count == 0)
            {
                if (warnIfNone)
                {
                    DlgMessages.NoPropertyFields.Show();
                }
            }
            else
            {
                // Get custom properties window proxy
                var items = new List<CustomPropertiesWindow.CustomPropertyProxy>();

                // Add used built-in & custom properties to window
                var builtInDict = new HashSet<String>(new UpperStringEqualityComparer());
                // First pass over DOCPROPERTY names: an existing custom property wins, then a
                // built-in property of that name, else a new property is created.
                foreach (var item in usedFields.CustomProperties)
                    if (customProperties.ContainsKey(item))
                    {
                        items.Add(GetProxy(customProperties[item]));
                    }
                    else if (builtIns.ContainsKey(item))
                    {
                        items.Add(GetProxy(builtIns[item], true));
                        builtInDict.Add(item);
                    }
                    else
                    {
                        // Creates a string property whose value is its own name, so the field has
                        // something to show; a field reading DOCPROPERTY "Client" with no such
                        // property adds Client = "Client" to the dialog.
                        items.Add(GetProxy(((DocumentProperties)doc.CustomDocumentProperties).Add(item, false, MsoDocProperties.msoPropertyTypeString, item)));
                    }

                // Adds a built-in proxy only for names the first pass listed as custom because a
                // custom property of that name exists, so such a name appears twice, once per
                // kind.
                foreach (var item in usedFields.CustomProperties)
                    if (builtIns.ContainsKey(item) && !builtInDict.Contains(item))
                    {
                        items.Add(GetProxy(builtIns[item], true));
                        builtInDict.Add(item);
                    }
                // Names from dedicated built-in fields such as a title field; builtInDict keeps a
                // property already listed through a DOCPROPERTY field from being added twice.
                foreach (var item in usedFields.BuiltInProperties)
                    if (builtIns.ContainsKey(item) && !builtInDict.Contains(item))
                    {
                        items.Add(GetProxy(builtIns[item], true));
                        builtInDict.Add(item);
                    }

                // Update - Show dialog to select custom properties
                CustomPropertiesWindow window = new CustomPropertiesWindow
                {
                    CustomProperties = items.ToArray()
                };

                // Update - Process selected custom properties
                if (UIMgr.InitAndShowDialogWithResult(window, false))
                {
                    // Each proxy's Tag is the DocumentProperty it was built from, so values go
                    // back to the same live object; text in a Number or Float property that does
                    // not parse makes float.Parse throw here.
                    foreach (var property in window.CustomProperties)
                        SetPropertyValue((DocumentProperty)property.Tag, property);

                    // Values must all be written before any field update, or the fields would show
                    // the old values.
                    doc.Content.Fields.Update();

                    // Document.Fields and Content cover only the main text story, so each header
                    // and footer's fields are updated one by one here, per section.
                    foreach (Section section in doc.Sections)
                    {
                        // Must init all custom properties in a field, otherwise we will get a field error 
                        doc.Fields.Update();

                        var headers = section.Headers;
                        foreach (HeaderFooter header in headers)
                        {
                            var headerFields = header.Range.Fields;
                            foreach (Field field in headerFields)
                            {
                                field.Update();
                            }
                        }

                        var footers = section.Footers;
                        foreach (HeaderFooter footer in footers)
                        {
                            var footerFields = footer.Range.Fields;
                            foreach (Field field in footerFields)
                            {
                                field.Update();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get all property fields within OpenXml doc. 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public object GetUsedFields(Document doc)
        {
            // The result is a private UsedFields typed as object; callers keep it and pass it back
            // to UpdateCustomFields(Range, object).
            var builtIns = InitbuiltInProperties(doc);
            return GetUsedProperties(doc.Content, builtIns);
        }

        /// <summary>
        /// Update custom fields in document with given range. 
        /// Uses passed used fields if it contains all property fields of given range
        /// Otherwise update document fields, determine used fields and call itself
        /// </summary>
        /// <param name="range">Range where used in change (can be different from range in state!)</param>
        /// <param name="documentFields">Used fields</param>
        public void UpdateCustomFields(Range range, object documentFields)
        {
            // Expects the object from GetUsedFields; its sets are changed in place below, so the
            // caller's copy grows with each new name.
            var determinedFields = documentFields as UsedFields;
            var doc = range.Document;
            var builtIns = InitbuiltInProperties(doc);
            // Only the changed range is parsed, not the whole document.
            var usedFields = GetUsedProperties(range, builtIns);

            if (usedFields.BuiltInProperties.Count == 0 && usedFields.CustomProperties.Count == 0)
            {
                return;
            }
            else if (!usedFields.BuiltInProperties.IsSubsetOf(determinedFields.BuiltInProperties) || !usedFields.CustomProperties.IsSubsetOf(determinedFields.CustomProperties))
            {
                // A name in the range not yet known (sets use the default, case-sensitive
                // comparer) merges into the stored sets and reopens the full dialog with them, so
                // the new property gets a value.
                determinedFields.BuiltInProperties.UnionWith(usedFields.BuiltInProperties);
                determinedFields.CustomProperties.UnionWith(usedFields.CustomProperties);
                UpdateCustomFields(range.Document, false, determinedFields);
            }
            else if(usedFields.BuiltInProperties.Count > 0 || usedFields.CustomProperties.Count > 0)
            {
                // All names are already known, so refreshing the main content fields is enough and
                // no dialog is shown.
                doc.Content.Fields.Update();
            }
        }

        /// <summary>
        /// Inserts a custom fields in document prefilled with a given range.
        /// </summary>
        /// <param name="range">Range to prefill custom field</param>
        public void InsertCustomField(Range range)
        {
            Document doc = range.Document;
            var builtIns = GetBuiltInProperties(doc);
            var customProperties = (DocumentProperties)doc.CustomDocumentProperties;
            // usedFields decides deletability: a custom property may be deleted only if no
            // DOCPROPERTY field names it exactly (case-sensitive).
            var usedFields = GetUsedProperties(doc.Content, InitbuiltInProperties(doc));
			// The list shows the nine built-in properties first, in GetBuiltInProperties order,
			// then the custom properties not excluded; built-in proxies always have CanDelete
			// false.
			List<CustomPropertiesWindow.CustomPropertyProxy> proxies = builtIns.Select(x => GetProxy(x, true))
				.Concat(customProperties.OfType<DocumentProperty>().Where(x => !_excludedPropNames.Contains(x.Name)).Select(x => 
                    GetProxy(x, false, !usedFields.CustomProperties.Contains(x.Name))
                )).ToList();

            // The dialog gets callbacks that act on the document directly, so a delete or add in
            // the dialog changes the document even if the dialog is then cancelled.
            InsertCustomPropertyWindow window = new InsertCustomPropertyWindow
            {
                CustomProperties = new ObservableCollection<CustomPropertiesWindow.CustomPropertyProxy>(proxies),
                DeleteProperty = new PropertyDeleteController(doc).DeleteProperty,
                AddDocumentProperty = p =>
                {
                    // A property added in the dialog is always a string property named by its
                    // display name; storing it in Tag lets the code below cast Tag to
                    // DocumentProperty as for listed ones.
                    var property = ((DocumentProperties)doc.CustomDocumentProperties).Add(p.DisplayName, false, MsoDocProperties.msoPropertyTypeString, p.StringValue);
                    p.Tag = property;
                }
            };

            if (UIMgr.InitAndShowDialogWithResult(window, true))
            {
                DocumentProperty documentProperty = null;
                WdFieldType wdFieldType = WdFieldType.wdFieldDocProperty;
                var selectedProperty = window.SelectedProperty;
                // Confirming without a selection inserts nothing, though adds and deletes made in
                // the dialog remain.
                if (selectedProperty == null)
                    return;

                documentProperty = (DocumentProperty)selectedProperty.Tag;

                // A blank text value becomes a visible placeholder; a property named Project with
                // no value is saved as "[Project]" so the inserted field is not empty.
                if (selectedProperty.PropertyType == CustomPropertiesWindow.PropertyType.Text && string.IsNullOrWhiteSpace(selectedProperty.StringValue))
                    selectedProperty.StringValue = string.Format("[{0}]", selectedProperty.Name);

                SetPropertyValue(documentProperty, selectedProperty);

                if (selectedProperty.IsBuiltIn)
                {
                    // Only Title, Author, Comments, Keywords and Subject have a dedicated field
                    // type; the other built-ins and all custom properties keep wdFieldDocProperty.
                    var typeMap = GetBuiltInTypeMap(doc);
                    if (typeMap.ContainsKey(selectedProperty.Name.ToUpper()))
                        wdFieldType = typeMap[documentProperty.Name.ToUpper()];
                }

                // The field code uses the name in quotes; a dedicated field type takes
                // no code text.
                if (wdFieldType == WdFieldType.wdFieldDocProperty)
                    range.Fields.Add(range, wdFieldType, "\"" + documentProperty.Name + "\"", true);
                else
                    range.Fields.Add(range, wdFieldType, System.Type.Missing, true);

                // Refreshes the new field and every other field that shows the value just written.
                doc.Content.Fields.Update();
            }
        }

        /// <summary>
        /// Get document properties proxy
        /// </summary>
        /// <param name="docProperty"></param>
        /// <param name="isBuiltIn"></param>
        /// <param name="canDelete"></param>
        /// <returns></returns>
        private CustomPropertiesWindow.CustomPropertyProxy GetProxy(DocumentProperty docProperty, bool isBuiltIn = false, bool canDelete = false)
        {
            // DisplayName comes from a translation key built from the name without spaces, so
            // Project Code looks up "TextLiterals.CustomProperty.ProjectCode"; Tag keeps the live
            // property for later write-back and deletion.
            var property = new CustomPropertiesWindow.CustomPropertyProxy
            {
                Name = docProperty.Name,
                DisplayName = TranslationHelper.GetTranslation("TextLiterals.CustomProperty." + docProperty.Name.Replace(" ", string.Empty), docProperty.Name),
                PropertyType = GetPropertyType(docProperty.Type),
                Tag = docProperty,
                IsBuiltIn = isBuiltIn,
                CanDelete = canDelete
            };
            // The value is filled after PropertyType is set, because SetProxyValue picks the value
            // slot from it.
            SetProxyValue(property, docProperty);
            return property;
        }

        /// <summary>
        /// Get property type
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private CustomPropertiesWindow.PropertyType GetPropertyType(MsoDocProperties property)
        {
            // Float and Number share one numeric editor, and any other Office type, including
            // string, is edited as text.
            switch (property)
            {
                case MsoDocProperties.msoPropertyTypeBoolean:
                    return CustomPropertiesWindow.PropertyType.YesNo;
                case MsoDocProperties.msoPropertyTypeDate:
                    return CustomPropertiesWindow.PropertyType.Date;
                case MsoDocProperties.msoPropertyTypeFloat:
                case MsoDocProperties.msoPropertyTypeNumber:
                    return CustomPropertiesWindow.PropertyType.Number;
                default:
                    return CustomPropertiesWindow.PropertyType.Text;
            }
        }

        /// <summary>
        /// Initialize property proxy value
        /// </summary>
        /// <param name="proxy"></param>
        /// <param name="docProperty"></param>
        private void SetProxyValue(CustomPropertiesWindow.CustomPropertyProxy proxy, DocumentProperty docProperty)
        {
            // Date and YesNo read the raw value; everything else is shown as its string form, with
            // a null value as an empty string.
            switch (proxy.PropertyType)
            {
                case CustomPropertiesWindow.PropertyType.Date:
                    proxy.DateValue = docProperty.Value;
                    break;
                case CustomPropertiesWindow.PropertyType.YesNo:
                    proxy.BoolValue = docProperty.Value;
                    break;
                default:
                    proxy.StringValue = docProperty.Value == null ? string.Empty : docProperty.Value.ToString();
                    break;
            }
        }

        /// <summary>
        /// Init document property value
        /// </summary>
        /// <param name="docProperty"></param>
        /// <param name="proxy"></param>
        private void SetPropertyValue(DocumentProperty docProperty, CustomPropertiesWindow.CustomPropertyProxy proxy)
        {
            // Chooses by the property's own Office type, not the proxy type, so a built-in or
            // custom property keeps its kind.
            switch (docProperty.Type)
            {
                case MsoDocProperties.msoPropertyTypeDate:
                    docProperty.Value = proxy.DateValue;
                    break;
                case MsoDocProperties.msoPropertyTypeBoolean:
                    docProperty.Value = proxy.BoolValue;
                    break;
                case MsoDocProperties.msoPropertyTypeFloat:
                    docProperty.Value = float.Parse(proxy.StringValue);
                    break;
                case MsoDocProperties.msoPropertyTypeNumber:
                    int number;
                    // An integer property given a fraction changes type: "2.5" fails int.TryParse,
                    // so the property becomes Float and stores 2.5; float.Parse follows the
                    // current culture.
                    if (int.TryParse(proxy.StringValue, out number))
                        docProperty.Value = number;
                    else
                    {
                        docProperty.Type = MsoDocProperties.msoPropertyTypeFloat;
                        docProperty.Value = float.Parse(proxy.StringValue);
                    }
                    break;
                case MsoDocProperties.msoPropertyTypeString:
                    docProperty.Value = proxy.StringValue;
                    break;
            }
        }

        /// <summary>
        /// Init built-in properties
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private Dictionary<string, DocumentProperty> InitbuiltInProperties(Document doc)
        {
            // Dictionary form of the nine built-ins, used to recognise dedicated built-in field
            // codes and DOCPROPERTY names that refer to built-ins.
            return GetBuiltInProperties(doc).ToDictionary(x => x.Name, new UpperStringEqualityComparer());
        }

        /// <summary>
        /// get all built in properties
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private List<DocumentProperty> GetBuiltInProperties(Document doc)
        {
            // A fixed set of nine built-in properties is offered; other Word built-ins are neither
            // listed nor recognised in field codes.
            var result = new List<DocumentProperty>();
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyTitle]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyAuthor]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyComments]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyCategory]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyCompany]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyHyperlinkBase]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyKeywords]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertyManager]);
            result.Add(doc.BuiltInDocumentProperties[WdBuiltInProperty.wdPropertySubject]);

            return result;
        }

        /// <summary>
        /// get all built in types to map
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private Dictionary<string, WdFieldType> GetBuiltInTypeMap(Document doc)
        {
            // Maps the upper-cased property name to the Word field type that shows it;
            // InsertCustomField looks names up here with ToUpper as well.
            var result = new Dictionary<string, WdFieldType>();
            AddPropertyMap(doc, WdBuiltInProperty.wdPropertyTitle, WdFieldType.wdFieldTitle, result);
            AddPropertyMap(doc, WdBuiltInProperty.wdPropertyAuthor, WdFieldType.wdFieldAuthor, result);
            AddPropertyMap(doc, WdBuiltInProperty.wdPropertyComments, WdFieldType.wdFieldComments, result);
            AddPropertyMap(doc, WdBuiltInProperty.wdPropertyKeywords, WdFieldType.wdFieldKeyWord, result);
            AddPropertyMap(doc, WdBuiltInProperty.wdPropertySubject, WdFieldType.wdFieldSubject, result);
            return result;
        }

        /// <summary>
        /// Add a built in property to field map 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="property"></param>
        /// <param name="fieldType"></param>
        /// <param name="map"></param>
        private void AddPropertyMap(Document doc, WdBuiltInProperty property, WdFieldType fieldType, Dictionary<string, WdFieldType> map)
        {
            var proxy = doc.BuiltInDocumentProperties[property];
            // Add throws on a duplicate key, which the five distinct properties above avoid.
            map.Add(proxy.Name.ToUpper(), fieldType);
        }

        /// <summary>
        /// Get all property names of document property fields
        /// </summary>
        /// <param name="range"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        private UsedFields GetUsedProperties(Range range, Dictionary<string, DocumentProperty> map)
        {
            // The range is exported as an Open XML package and read with the Open XML SDK, because
            // field codes are easier to read from XML than through interop.
            var bytes = OpenXmlHelper.GetWordProcessingDocumentStreamSource(range);
            var state = new ParseState();

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(bytes, 0, bytes.Length);
                // Opened read-only; the package is only read.
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(ms, false))
                {
                    // Check all parts
                    foreach (var item in wordDoc.MainDocumentPart.Document.Body.ChildElements)
                    {
                        // One ParseState spans body, headers and footers, so the field begin/end
                        // flag carries from one element to the next in document order.
                        ProcessElement(state, item, map);
                    }

                    // Every header and footer part in the package is scanned, whichever section it
                    // belongs to.
                    foreach (var headerPart in wordDoc.MainDocumentPart.HeaderParts)
                    {
                        foreach (var item in headerPart.Header.ChildElements)
                        {
                            ProcessElement(state, item, map);
                        }
                    }

                    foreach (var footerPart in wordDoc.MainDocumentPart.FooterParts)
                    {
                        foreach (var item in footerPart.Footer.ChildElements)
                        {
                            ProcessElement(state, item, map);
                        }
                    }
                }
            }

            // Runs after the streams are disposed, once parsing is done.
            OpenXmlHelper.CleanTemporaryXmlFolder();
            return state.UsedFields;
        }

        /// <summary>
        /// Checks a element and adds all found property fields to result state
        /// </summary>
        /// <param name="state"></param>
        /// <param name="element"></param>
        /// <param name="map"></param>
        private void ProcessElement(ParseState state, OpenXmlElement element, Dictionary<string, DocumentProperty> map)
        {
            // A simple field holds its whole code in Instruction, e.g. DOCPROPERTY "Client".
            string property = null;
            if (element is SimpleField)
            {
                var field = element as SimpleField;
                if (field.Instruction != null)
                    property = field.Instruction.Value;
            }

            // A complex field's code sits between a Begin and an End marker; the flag lets only
            // instruction text inside such a field count.
            if (element is FieldChar)
            {
                var fieldChar = element as FieldChar;
                if (fieldChar.FieldCharType != null)
                {
                    switch (fieldChar.FieldCharType.Value)
                    {
                        case FieldCharValues.Begin:
                            state.FieldActive = true;
                            break;
                        case FieldCharValues.End:
                            state.FieldActive = false;
                            break;
                        default:
                            break;
                    }
                }
            }

            // A paragraph's whole inner text is also parsed as if it were a field code, so a
            // paragraph whose first word names a built-in property is counted too.
            if ((element is FieldCode && state.FieldActive) || element is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
                property = element.InnerText;

            if (property != null && !string.IsNullOrEmpty(property.Trim()))
            {
                // Quotes separate a quoted name that may hold spaces: DOCPROPERTY "Project Code"
                // \* MERGEFORMAT splits into "DOCPROPERTY ", "Project Code" and a formatting
                // switch.
                var splitProperties = property.Trim().Split('"').Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                // With a quoted part, the words before the first quote are kept and the quoted
                // text is appended whole, giving [DOCPROPERTY, Project Code]; without quotes, the
                // code splits on spaces, so TITLE \* MERGEFORMAT gives [TITLE, \*, MERGEFORMAT].
                var splitNameAndFormatting = (splitProperties.Length <= 1 ? property.Trim().Split(' ') : splitProperties[0].Split(' ').Where(s => !string.IsNullOrWhiteSpace(s)).Concat(new List<string>() { (splitProperties[1]) }))
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToArray(); // Delete empty strings

                // Needs a name after the keyword; a bare DOCPROPERTY falls through to the built-in
                // lookup.
                if (splitNameAndFormatting[0].Equals("DOCPROPERTY", StringComparison.InvariantCultureIgnoreCase) && splitNameAndFormatting.Length >= 2)
                { //Custom Properties
                    state.UsedFields.CustomProperties.Add(splitNameAndFormatting[1]);
                }
                else if (map.ContainsKey(splitNameAndFormatting[0])) //Built-In Properties
                    state.UsedFields.BuiltInProperties.Add(splitNameAndFormatting[0]);
            }

            // Children are always visited, including after a paragraph was parsed, so nested
            // simple fields and field codes are checked in their own right.
            foreach (var child in element.ChildElements)
            {
                ProcessElement(state, child, map);
            }
        }

        /// <summary>
        /// Internal state class on parsing
        /// </summary>
        private class ParseState
        {
            /// <summary>
            /// True between a Begin and an End field marker.
            /// </summary>
            public bool FieldActive { get; set; }
            public UsedFields UsedFields { get; set; }

            public ParseState()
            {
                UsedFields = new UsedFields();
            }
        }

        /// <summary>
        /// Internal result class containing used fields
        /// </summary>
        private class UsedFields
        {
            public UsedFields()
            {
                // Both sets use the default comparer, so names differing only in case are separate
                // entries and fail each other's subset checks.
                BuiltInProperties = new HashSet<string>();
                CustomProperties = new HashSet<string>();
            }

            public HashSet<string> BuiltInProperties { get; private set; }
            public HashSet<string> CustomProperties { get; private set; }

            /// <summary>
            /// True when either set has a name that mainSet lacks; {A, B} against {A} gives a count
            /// of 2 against an intersection of 1, so true.
            /// </summary>
            public bool HasExtraFields(UsedFields mainSet)
            {
                return HasExtraFields(BuiltInProperties, mainSet.BuiltInProperties) || HasExtraFields(CustomProperties, mainSet.CustomProperties);
            }

            private bool HasExtraFields(HashSet<string> subSet, HashSet<string> mainSet)
            {
                return subSet.Count > subSet.Intersect(mainSet).Count();
            }
        }

        /// <summary>
        /// Lets InsertCustomPropertyWindow delete a property without knowing the document model.
        /// </summary>
        private class PropertyDeleteController
        {
            Document _doc;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="doc"></param>
            public PropertyDeleteController(Document doc)
            {
                _doc = doc;
            }

            /// <summary>
            /// Delete property and return null.
            /// </summary>
            /// <param name="property"></param>
            /// <returns></returns>
            public string DeleteProperty(CustomPropertiesWindow.CustomPropertyProxy proxy)
            {
                // Tag is the live DocumentProperty set by GetProxy or by the dialog's add
                // callback, so the delete takes effect in the document at once.
                DocumentProperty property = proxy.Tag as DocumentProperty;
                property.Delete();
                return null;
            }
        }
    }
}
