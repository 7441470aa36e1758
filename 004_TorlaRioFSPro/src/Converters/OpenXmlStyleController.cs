/*
 * Keeps lookup tables over a Word document's style and numbering parts so callers can find,
 * create, rename and alias styles and build list definitions that stay consistent with those
 * parts. The constructor indexes every existing style by name, by id and by each name or alias,
 * then maps numbering instance ids to the level definitions of their abstract numbering. Every
 * public mutator edits the document XML and these maps together, so the maps must be changed only
 * through these methods. When a new name or alias collides with one already in use, the other
 * style is renamed with a numeric suffix instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace TorlaRio.FSPro.Converters
{
    public class OpenXmlStyleController
    {
        private StyleDefinitionsPart _stylePart;
        private NumberingDefinitionsPart _numberingPart;
        /// <summary>
        /// Display name to style; Dictionary.Add throws if two styles share a name, so names are
        /// kept unique here.
        /// </summary>
        private Dictionary<string, Style> _baseStyleMap = new Dictionary<string, Style>();
        /// <summary>
        /// Each style's own name and every alias point to the list of styles using it; a list can
        /// hold several styles, and lookups take the first.
        /// </summary>
        private Dictionary<string, List<Style>> _aliasStyleMap = new Dictionary<string, List<Style>>();
        /// <summary>
        /// Style id to style; ids are never renamed, only names and aliases are.
        /// </summary>
        private Dictionary<string, Style> _idStyleMap = new Dictionary<string, Style>();
        public OpenXmlStyleController(StyleDefinitionsPart stylePart, NumberingDefinitionsPart numberingPart)
        {
            _stylePart = stylePart;
            _numberingPart = numberingPart;
            
            var styles = stylePart.Styles.Elements<Style>();
            foreach (var style in styles)
            {
                _baseStyleMap.Add((string)style.StyleName.Val, style);
                _idStyleMap.Add(style.StyleId.Value, style);
                AddAliasToMap(style.StyleName.Val, style);
                if (style.Aliases != null)
                {
                    // Aliases are split on the first character of the current culture's list
                    // separator, so the same document can split differently under other cultures.
                    string[] aliases = style.Aliases.Val.ToString().Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
                    foreach (string alias in aliases)
                        AddAliasToMap(alias, style);
                }
            }
            // Runs after the style maps are filled; it needs only the numbering part.
            InitalizeNumbering();
        }
        
        /// <summary>
        /// Paragraph style names that get a companion character style named "&lt;Capitalized&gt;
        /// Char" when created as built-in.
        /// </summary>
        private static readonly HashSet<string> _linkedStyles;
        /// <summary>
        /// Names created as a character style only, with no paragraph style.
        /// </summary>
        private static readonly HashSet<string> _characterStyles;
        static OpenXmlStyleController()
        {
            _linkedStyles = new HashSet<string> { "header", "footer" };
            _characterStyles = new HashSet<string> { "FollowedHyperlink", "HyperLink" };
            // Adds "heading 1" through "heading 9".
            for (int i = 1; i <= 9; ++i)
                _linkedStyles.Add("heading " + i);
        }
        /// <summary>
        /// Starts at -1 so that, in a document with no abstract numbering, the first one created
        /// gets id 0; numbering instances start from 0, so the first new one gets 1.
        /// </summary>
        int _maxAbstractNumId = -1;
        int _maxNumId;
        /// <summary>
        /// Numbering instance id to level index to Level; instances sharing an abstract definition
        /// share the same inner dictionary.
        /// </summary>
        Dictionary<int, Dictionary<int, Level>> _levelMap = new Dictionary<int, Dictionary<int, Level>>();
        private void InitalizeNumbering()
        {
            // A missing numbering root is created so AddNumbering can always append to it.
            if (_numberingPart.Numbering == null)
                _numberingPart.Numbering = new Numbering();
            _levelMap = new Dictionary<int, Dictionary<int, Level>>();
            var abstractNumIdLevelMap = new Dictionary<int, Dictionary<int, Level>>();
            foreach(var aNum in _numberingPart.Numbering.Elements<AbstractNum>())
            {
                // Abstract numbering without an id is skipped, so an instance pointing at it would
                // fail the dictionary lookup below.
                if (aNum != null && aNum.AbstractNumberId != null)
                {
                    var lvlMap = new Dictionary<int, Level>();
                    foreach(var level in aNum.Elements<Level>())
                            lvlMap.Add(level.LevelIndex, level);
                    int abstractNumId = aNum.AbstractNumberId.Value;
                    _maxAbstractNumId = Math.Max(abstractNumId, _maxAbstractNumId);
                    abstractNumIdLevelMap.Add(abstractNumId, lvlMap);
                }
            }
            foreach (var numberingInstance in _numberingPart.Numbering.Elements<NumberingInstance>())
            {
                int numId = numberingInstance.NumberID.Value;
                _maxNumId = Math.Max(numId, _maxNumId);
                // Resolves the instance to its abstract definition's levels; this throws if the
                // referenced abstract id was not found above.
                _levelMap.Add(numId, abstractNumIdLevelMap[numberingInstance.AbstractNumId.Val]);
            }
        }

        /// <summary>
        /// Returns null when either the instance id or the level index is unknown, rather than
        /// throwing.
        /// </summary>
        public Level GetNumberingLevel(int numId, int levelIndex)
        {
            if (!_levelMap.ContainsKey(numId) || !_levelMap[numId].ContainsKey(levelIndex))
                return null;
            return _levelMap[numId][levelIndex];
        }
        private void AddAliasToMap(string aliasName, Style style)
        {
            if (_aliasStyleMap.ContainsKey(aliasName))
                _aliasStyleMap[aliasName].Add(style);
            else
                _aliasStyleMap.Add(aliasName, new List<Style>() { style });
        }
        /// <summary>
        /// Drops the key once no style uses the name, so ContainsKey checks on the alias map
        /// reflect only names in use.
        /// </summary>
        private void RemoveAliasFromMap(string aliasName, Style style)
        {
            var list = _aliasStyleMap[aliasName];
            list.Remove(style);
            if (list.Count == 0)
                _aliasStyleMap.Remove(aliasName);
        }

        /// <summary>
        /// Gives the named built-in style the alias from the domain name, creating the style if it
        /// is absent. An unchanged alias returns early; otherwise the old aliases are unregistered,
        /// other styles holding the new alias are renamed, and the new alias is stored and
        /// registered. A null alias clears it.
        /// </summary>
        public void SetAliasForBuiltIn(TorlaRio.FSPro.Domain.StyleName styleName, string styleToken)
        {
            var style = GetStyleByName(styleToken) ?? CreateStyle(styleToken, true);
            if (style.Aliases != null)
            {
                if (style.Aliases.Val == styleName.AliasName)
                    return;
                string[] oldAliases = style.Aliases.Val.ToString().Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
                foreach (string oldAlias in oldAliases)
                    RemoveAliasFromMap(oldAlias, style);
            }
            if (styleName.AliasName != null)
            {
                // Must run before registering, so any other style already holding this alias is
                // renamed and the alias points only to this style.
                ReserveAliasName(styleName.AliasName, style);
                style.Aliases = new Aliases() { Val = styleName.AliasName };
                AddAliasToMap(styleName.AliasName, style);
            }
            else
                style.Aliases = null;
        }
        public Style GetStyleByName(string styleToken)
        {
            if (!_baseStyleMap.ContainsKey(styleToken))
                return null;
            return _baseStyleMap[styleToken];
        }
        public Style GetStyleById(string styleId)
        {
            if (!_idStyleMap.ContainsKey(styleId))
                return null;
            return _idStyleMap[styleId];
        }
        Dictionary<string, string> _builtInTokenMap = new Dictionary<string, string>()
        {
            { "Header", "header" },
            { "Footer", "footer" },
            { "TOC 1", "toc 1" },
            { "TOC 2", "toc 2" },
            { "TOC 3", "toc 3" },
            { "TOC 4", "toc 4" },
            { "TOC 5", "toc 5" },
            { "Caption", "caption" },
            { "Table of Figures", "table of figures" },
        };

        private string GetRealName(string source)
        {
            if (!_builtInTokenMap.ContainsKey(source))
                return source;
            return _builtInTokenMap[source];
        }

        /// <summary>
        /// Translates display tokens such as "TOC 1" to their stored lowercase names (for example
        /// "toc 1") before looking up; names not in the table pass through unchanged.
        /// </summary>
        public Style GetStyleByAlias(string styleName)
        {
            string fixedSource = GetRealName(styleName);
            if (!_aliasStyleMap.ContainsKey(fixedSource))
                return null;
            // Several styles can share a name or alias; the first registered wins.
            return _aliasStyleMap[fixedSource][0];
        }
        /// <summary>
        /// Returns the style with this exact name, or creates a non-built-in paragraph style, and
        /// in both cases strips its aliases so only its own name finds it through the alias map.
        /// </summary>
        public Style GetOrCreateCustomStyle(string styleName)
        {
            var style = GetStyleByName(styleName) ?? CreateStyle(styleName, false);
            if (style.Aliases != null)
            {
                string[] oldAliases = style.Aliases.Val.ToString().Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
                foreach (string oldAlias in oldAliases)
                    RemoveAliasFromMap(oldAlias, style);
            }
            style.Aliases = null;
            return style;
        }

        /// <summary>
        /// Supplies everything AddNumbering needs to build one multilevel list: the list style's
        /// name, the level count, and per level the format, text, indents, tab stop, font and an
        /// optional paragraph style to bind to that level.
        /// </summary>
        public interface INumberingProvider
        {
            string StyleName { get; }
            int LevelCount { get; }
            NumberFormatValues GetNumberFormat(int level);
            string GetLinkedStyleName(int level);
            string GetLevelText(int level);
            int GetLeft(int level);
            int? GetHanging(int level);
            int? GetFirstLine(int level);
            int? GetTabStop(int level);
            String GetFontFamily(int level);
            int? GetFontSize(int level);
        }
        /// <summary>
        /// Numbering is added only once per list style: if the style already carries numbering
        /// properties, the provider is ignored.
        /// </summary>
        public void AddNumberStyle(INumberingProvider numberingProvider)
        {
            var listStyle = GetOrCreateListStyle(numberingProvider.StyleName);
            if (listStyle.StyleParagraphProperties == null)
            {
                listStyle.StyleParagraphProperties = new StyleParagraphProperties();
            }
            if (listStyle.StyleParagraphProperties.NumberingProperties == null)
            {
                AddNumbering(numberingProvider, listStyle);
            }
        }

        private Style GetOrCreateListStyle(string styleName)
        {
            Style style = GetStyleByName(styleName);
            // A same-named style of another type is renamed with a numeric suffix (for example
            // "Bullets" becomes "Bullets 1") so a new numbering style can take the name; a style
            // with no type set is reused as is.
            if (style != null && style.Type != null && style.Type.Value != StyleValues.Numbering)
            {
                IndexName(styleName, style);
                style = null;
            }
            if (style == null)
            {
                var styleIdName = GetFreeIdName(styleName);
                style = new Style(new StyleName()
                {
                    Val = styleName
                })
                {
                    StyleId = styleIdName,
                    CustomStyle = new OnOffValue(true),
                    Type = StyleValues.Numbering
                };
                AddToDoc(style);
            }
            return style;
        }

        /// <summary>
        /// Appends a new abstract numbering and a numbering instance pointing to it, links the
        /// abstract back to the list style, and points the list style at the instance. For example,
        /// with abstract ids up to 2 and instance ids up to 3, the new abstract gets 3 and the
        /// instance 4.
        /// </summary>
        private void AddNumbering(INumberingProvider numberingProvider, Style style)
        {
            var abstractNumId = new AbstractNum()
            {
                AbstractNumberId = ++_maxAbstractNumId,
                MultiLevelType = new MultiLevelType() { Val = MultiLevelValues.Multilevel },
                StyleLink = new StyleLink() { Val = style.StyleId }
            };
            _numberingPart.Numbering.AppendChild(abstractNumId);
            var numberingInstance = new NumberingInstance()
            {
                NumberID = ++_maxNumId,
                AbstractNumId = new AbstractNumId() { Val = _maxAbstractNumId }
            };
            _numberingPart.Numbering.AppendChild(numberingInstance);
            if (style.StyleParagraphProperties == null)
                style.StyleParagraphProperties = new StyleParagraphProperties();
            // Replaces any numbering properties the style already had.
            style.StyleParagraphProperties.NumberingProperties = new NumberingProperties() { NumberingId = new NumberingId() { Val = _maxNumId } };
            var lvlMap = new Dictionary<int, Level>();
            for (int i = 0; i < numberingProvider.LevelCount; ++i)
            {
                var level = CreateLevel(numberingProvider, i);
                string linkedStyleName = numberingProvider.GetLinkedStyleName(i);
                Style styleByLevel = null;
                if (linkedStyleName != null)
                {
                    // A linked paragraph style is found or created by exact name and loses its
                    // aliases.
                    styleByLevel = GetOrCreateCustomStyle(linkedStyleName);
                    level.ParagraphStyleIdInLevel = new ParagraphStyleIdInLevel() { Val = styleByLevel.StyleId.Value };
                    if (styleByLevel.StyleParagraphProperties == null)
                        styleByLevel.StyleParagraphProperties = new StyleParagraphProperties();
                    if (styleByLevel.StyleParagraphProperties.NumberingProperties == null)
                        styleByLevel.StyleParagraphProperties.NumberingProperties = new NumberingProperties();
                    // The paragraph style gets the new instance id and this level index, so
                    // paragraphs using that style are numbered at level i.
                    styleByLevel.StyleParagraphProperties.NumberingProperties.NumberingId = new NumberingId { Val = _maxNumId };
                    styleByLevel.StyleParagraphProperties.NumberingProperties.NumberingLevelReference = new NumberingLevelReference() { Val = i };
                }
                abstractNumId.AppendChild(level);
                lvlMap.Add(i, level);
            }
            // Registers the levels so GetNumberingLevel can answer for the new instance without
            // re-reading the part.
            _levelMap.Add(_maxNumId, lvlMap);
        }

        /// <summary>
        /// Builds level i from the provider: numbering starts at 1, a space follows the number and
        /// the number is left-justified.
        /// </summary>
        private static Level CreateLevel(INumberingProvider numberingProvider, int i)
        {
            var hanging = numberingProvider.GetHanging(i);
            var firstLine = numberingProvider.GetFirstLine(i);
            var tab = numberingProvider.GetTabStop(i);
            // Left indent is always written; first-line and hanging indents only when the provider
            // returns a value.
            var indentation = new Indentation() { Left = numberingProvider.GetLeft(i).ToString() };
            if (firstLine != null)
                indentation.FirstLine = firstLine.ToString();
            if (hanging != null)
                indentation.Hanging = hanging.ToString();
            var level = new Level()
            {
                LevelIndex = i,
                StartNumberingValue = new StartNumberingValue() { Val = 1 },
                NumberingFormat = new NumberingFormat() { Val = numberingProvider.GetNumberFormat(i) },
                LevelSuffix = new LevelSuffix() { Val = LevelSuffixValues.Space },
                LevelText = new LevelText() { Val = numberingProvider.GetLevelText(i) },
                LevelJustification = new LevelJustification() { Val = LevelJustificationValues.Left },
                PreviousParagraphProperties = new PreviousParagraphProperties()
                {
                    Indentation = indentation,
                    Tabs = tab == null ? null : new Tabs(new TabStop()
                    {
                        Position = tab.Value,
                        Val = TabStopValues.Number
                    })
                }
            };
            string fontFamily = numberingProvider.GetFontFamily(i);
            // Font size is applied only together with a font family; a size returned without a
            // family is ignored.
            if (fontFamily != null)
            {
                if (level.NumberingSymbolRunProperties == null)
                    level.NumberingSymbolRunProperties = new NumberingSymbolRunProperties();
                level.NumberingSymbolRunProperties.RunFonts = new RunFonts()
                {
                    Ascii = fontFamily,
                    HighAnsi = fontFamily,
                    Hint = FontTypeHintValues.Default
                };
                var fontSize = numberingProvider.GetFontSize(i);
                if (fontSize != null)
                    level.NumberingSymbolRunProperties.FontSize = new FontSize() { Val = fontSize.ToString() };
            }
            return level;
        }

        /// <summary>
        /// Appends a new style and registers it in all three maps; Dictionary.Add throws if its id
        /// or name is already present, so callers pick a free id and a free name first.
        /// </summary>
        private void AddToDoc(Style style)
        {
            _stylePart.Styles.AppendChild(style);
            _idStyleMap.Add(style.StyleId.Value, style);
            _baseStyleMap.Add(style.StyleName.Val, style);
            AddAliasToMap(style.StyleName.Val, style);
        }

        /// <summary>
        /// Renames every style other than styleToName that currently holds this name or alias. A
        /// null styleToName renames all of them, freeing the name for a style about to be created.
        /// </summary>
        void ReserveAliasName(string name, Style styleToName)
        {
            if (!_aliasStyleMap.ContainsKey(name))
                return;
            // The list is copied because IndexName removes entries from the live list while this
            // loop runs.
            List<Style> usedStyles = new List<Style>(_aliasStyleMap[name]);
            foreach (var usedStyle in usedStyles)
            {
                if (usedStyle == styleToName)
                    continue;
                IndexName(name, usedStyle);
            }
        }
        /// <summary>
        /// Moves a style from a taken name or alias to the first free "name N", counting from 1.
        /// For example, if "heading 1 1" is already in use, "heading 1" becomes "heading 1 2". If
        /// the name is the style's own name, the style is renamed in the XML and in the name map;
        /// otherwise the matching alias is replaced. The id is left unchanged.
        /// </summary>
        public void IndexName(string name, Style styleToIndex)
        {
            int a = 1;
            string newName = null;
            // Checks only the alias map; it holds every style's name as well as its aliases.
            while (_aliasStyleMap.ContainsKey((newName = name + ' ' + a)))
                a++;
            List<Style> styles = _aliasStyleMap[name];
            styles.Remove(styleToIndex);
            if (styles.Count == 0)
                _aliasStyleMap.Remove(name);
            if (styleToIndex.StyleName.Val.ToString() == name)
            {
                styleToIndex.StyleName.Val = newName;
                _baseStyleMap.Remove(name);
                _baseStyleMap[newName] = styleToIndex;
            }
            else
            {
                var aliases = styleToIndex.Aliases.Val.ToString().Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
                for (int i = 0; i < aliases.Length; ++i)
                {
                    if (aliases[i] == name)
                    {
                        aliases[i] = newName;
                        break;
                    }
                }
                // The rewritten alias list is joined with a comma whatever separator it was split
                // on.
                styleToIndex.Aliases.Val = string.Join(",", aliases);
            }
            _aliasStyleMap.Add(newName, new List<Style>() { styleToIndex });
        }

        /// <summary>
        /// Creates a built-in or custom style. Built-in names in the linked set get a paragraph
        /// style plus a linked character style, for example "header" gives paragraph id "Header"
        /// and "Header Char" with id "HeaderChar". Built-in names in the character set get only a
        /// character style. Everything else gets only a paragraph style. Returns the paragraph
        /// style when one was made, otherwise the character style.
        /// </summary>
        private Style CreateStyle(string styleName, bool builtIn)
        {
            string paragraphStyleName = styleName;
            string characterStyleName = null;
            if (builtIn)
            {
                if (_linkedStyles.Contains(paragraphStyleName))
                {
                    //create dependent character style:
                    characterStyleName = GetCapitalizedString(paragraphStyleName) + " Char";
                }
                else if (_characterStyles.Contains(paragraphStyleName))
                {
                    characterStyleName = paragraphStyleName;
                    paragraphStyleName = null;
                }
            }
            string paragraphStyleId = null;
            string characterStyleId = null;
            Style paragraphStyle = null;
            Style characterStyle = null;
            if (paragraphStyleName != null)
            {
                // Names are freed and both ids chosen before either style is built, so each style
                // can name the other in its linked-style element.
                ReserveAliasName(paragraphStyleName, null);
                paragraphStyleId = GetFreeIdName(paragraphStyleName);
            }
            if (characterStyleName != null)
            {
                ReserveAliasName(characterStyleName, null);
                characterStyleId = GetFreeIdName(characterStyleName);
            }

            if (paragraphStyleName != null)
            {
                paragraphStyle = new Style(new StyleName()
                {
                    Val = paragraphStyleName
                }, new BasedOn()
                {
                    Val = "Normal"
                }, new LinkedStyle()
                {
                    Val = characterStyleId
                })
                {
                    StyleId = paragraphStyleId,
                    CustomStyle = new DocumentFormat.OpenXml.OnOffValue(!builtIn),
                    Type = StyleValues.Paragraph
                };
                // Removes the link element when there is no companion character style.
                if (characterStyleId == null)
                    paragraphStyle.LinkedStyle = null;
                _stylePart.Styles.AppendChild(paragraphStyle);
                _idStyleMap.Add(paragraphStyleId, paragraphStyle);
                _baseStyleMap.Add(paragraphStyleName, paragraphStyle);
                AddAliasToMap(paragraphStyleName, paragraphStyle);
            }
            if (characterStyleName != null)
            {
                characterStyle = _stylePart.Styles.AppendChild(new Style(new StyleName()
                {
                    Val = characterStyleName
                }, new BasedOn()
                {
                    Val = "DefaultParagraphFont"
                }, new LinkedStyle()
                {
                    Val = paragraphStyleId
                })
                {
                    StyleId = characterStyleId,
                    CustomStyle = new DocumentFormat.OpenXml.OnOffValue(builtIn),
                    Type = StyleValues.Character
                });
                _idStyleMap.Add(characterStyleId, characterStyle);
                _baseStyleMap.Add(characterStyleName, characterStyle);
                AddAliasToMap(characterStyleName, characterStyle);
            }
            // Callers receive null only if both names are null, which the branches above do not
            // produce for a non-null name.
            return paragraphStyle ?? characterStyle;
        }

        /// <summary>
        /// Builds an id by capitalizing the first letter and removing spaces, for example "heading
        /// 1" gives "Heading1". If that id is taken, digits from 0 upward are appended until one is
        /// free, so the next try is "Heading10".
        /// </summary>
        private string GetFreeIdName(string paragraphStyleName)
        {
            string freeIdName = GetCapitalizedString(paragraphStyleName).Replace(" ", "");
            if (_idStyleMap.ContainsKey(freeIdName))
            {
                int foundIndex = 0;
                while (_idStyleMap.ContainsKey(freeIdName + foundIndex))
                    foundIndex++;
                freeIdName += foundIndex;
            }
            return freeIdName;
        }



        /// <summary>
        /// Uppercases only the first character and leaves the rest unchanged; null returns null.
        /// </summary>
        private string GetCapitalizedString(string source)
        {
            if (source == null)
                return null;
            if (source.Length == 1)
                return source.ToUpper();
            return source.ToUpper().Substring(0, 1) + source.Substring(1);
        }
    }
}
