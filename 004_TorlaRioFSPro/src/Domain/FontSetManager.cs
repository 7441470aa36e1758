/*
 * Loads the stored font sets, migrates them, and marks which set is the default and which belongs
 * to the current document. The constructor reads the sets through SettingsManager and lets
 * UpdateStyles rename legacy heading styles and align the line and continued styles, saving each
 * changed set. It then reloads the list and adds any styles the built-in set has but a custom set
 * lacks. Static helpers pick items from NamedItemBase lists by name or default, and ReadFontSet
 * runs the version update on every set it reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Domain
{
    public class FontSetManager
    {
        public const string DefaultName = "Default";

        /// <summary>
        /// Read when the type is first used and read again by each constructor, so SetBlockWidth
        /// uses the block label width stored at the last construction.
        /// </summary>
        private static FSPro5Settings _settings = StoreHelper.ReadOrDefault<FSPro5Settings>();

        /// <summary>
        /// Read by GetDefault and the constructor; while it is null, both fall back to
        /// DefaultFontSetName from the stored settings.
        /// </summary>
        public static string SystemDefaultFontSetName { get; set; }   // overrides setting in FSPro User Settings ...

        /// <summary>
        /// Must be assigned before GetFontNames is called, since that method dereferences it.
        /// </summary>
        public static IStyleProvider StyleProvider { get; set; }

        public List<FontSet> FontSets { get; private set; }

        public static List<NamedItemBase> GetFontSets() => SettingsManager.GetStylesetNames();
        
        public static List<string> GetFontNames() => StyleProvider.GetAvailableFonts();

        public static NamedItemBase GetBuiltIn(List<NamedItemBase> items) => SettingsManager.GetFirstBuiltin<NamedItemBase>(items);

        /// <summary>
        /// With no match by name it returns the first item, or null for an empty list; with one
        /// match, that item; with several, the first whose Location is not Local. First throws if
        /// every match is Local. For example, a Local and a Builtin set both named Report yield the
        /// Builtin one.
        /// </summary>
        public static NamedItemBase GetDefault(List<NamedItemBase> items)
        {
            var name = SystemDefaultFontSetName ?? StoreHelper.ReadOrDefault<FSPro5Settings>().DefaultFontSetName;
            var locals = items.Where(i => i.Name == name).ToArray();
            switch (locals.Length)
            {
                case 0:
                    return items.FirstOrDefault();
                case 1:
                    return locals.First();
                default:
                    return locals.First(s => s.Location != "Local");
            }
        }

        /// <summary>
        /// Every branch uses FirstOrDefault, so no match gives null; a searchType value not listed
        /// falls back to an exact Name match.
        /// </summary>
        public static NamedItemBase GetByName(List<NamedItemBase> items,string name,SearchType searchType=SearchType.ByName)
        {
            // Either form of the default name, the constant or its translated text, returns the
            // first Builtin item whatever searchType asks for.
            if (name == DefaultName || name == TorlaRio.FSPro.Translations.Default.Text)
                return items.FirstOrDefault( item => item.Location == "Builtin");

            switch (searchType)
            {
                case SearchType.ByName:
                    return items.FirstOrDefault(x => x.Name == name);
                case SearchType.ByNameAndSuffix:
                    return items.FirstOrDefault(x => x.NameAndSuffix == name);
                case SearchType.EndsWith:
                    return items.FirstOrDefault(x => x.NameAndSuffix.EndsWith(name));
                // For example, with NameAndSuffix values Book and Book A and the name Book A2,
                // both are prefixes and the longer Book A wins.
                case SearchType.LongestStartsWith:
                    // The set whose name and suffix is the longest beginning of the name
                    return items.Where(x => name.StartsWith(x.NameAndSuffix)).OrderByDescending(x => x.NameAndSuffix.Length).FirstOrDefault();
                case SearchType.Strict:
                    // No name stands for the built-in set, as a document's settings store it
                    return name == null ? items.FirstOrDefault(item => item.Location == "Builtin") : items.FirstOrDefault(x => x.Name == name);
            }

            return items.FirstOrDefault(x => x.Name == name);

        }
        
        /// <summary>
        /// Works on the result of IOHelper.Clone rather than on prototype, and marks the result as
        /// not built-in with no file path. FileName is the sanitized name, which Save and Delete
        /// pass to SettingsManager.LocationOf.
        /// </summary>
        public FontSet Create(string name, FontSet prototype)
        {
            var fontSet = IOHelper.Clone(prototype);
            // Runs on the clone, so a block label without a width takes the stored default.
            SetBlockWidth(fontSet);
            fontSet.ClearLocation();   // Y: created item location must be cleared ...
            fontSet.Name = name;
            fontSet.FileName = IOHelper.SanitizeFileName(name);
            fontSet.FilePath = null;
            fontSet.IsBuiltin = false;
            return fontSet;
        }

        public void Delete(FontSet item)
        {
            StoreHelper.DeleteFrom(item, SettingsManager.LocationOf(item,item.FileName));
        }

        public void UpdateDocumentFontSet(FontSet item)
        {
            var fsSettings = StoreHelper.Read<FSProDocumentSettings>();
            // A null item stores an empty name; UpdateDefaultFontSet follows the same rule for the
            // default setting.
            fsSettings.FontSetName = item != null ? item.Name : string.Empty;
            StoreHelper.Save(fsSettings);
        }

        public void UpdateDefaultFontSet(FontSet item)
        {
            var fsSettings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            fsSettings.DefaultFontSetName = item != null ? item.Name : string.Empty;
            StoreHelper.Save(fsSettings);
        }

        public void Save(FontSet item)
        {
            StoreHelper.SaveTo(item, SettingsManager.LocationOf(item, item.FileName));
        }

        /// <summary>
        /// Migrates every non-built-in set in place and saves each changed set once. Returns true
        /// when at least one set was saved, which makes the constructor reload the list from the
        /// store.
        /// </summary>
        public bool UpdateStyles(List<FontSet> fontSets)
        {
            var result = false;
            foreach (var fontSet in fontSets)
            {
                if (fontSet.IsBuiltin)
                    continue;
                var update = false;
                if (UpdateLinesStyle(fontSet))
                    result = update = true;
                // Only Custom group styles are renamed; a legacy name in its plain or h-numbered
                // form becomes the matching alias, e.g. h2 Chapter Title becomes
                // StyleNames.ChapterTitle.AliasName.
                var customs = fontSet.Styles.Where(s => s.Group == FontSet.TypeGroup.Custom).ToArray();
                foreach (var style in customs)
                {
                    if (style.Name == "Part Title" || style.Name == "h1 Part Title")
                    {
                        style.Name = StyleNames.PartTitle.AliasName;
                        result = update = true;
                    }
                    if (style.Name == "Chapter Title" || style.Name == "h2 Chapter Title")
                    {
                        style.Name = StyleNames.ChapterTitle.AliasName;
                        result = update = true;
                    }
                    if (style.Name == "Section Title" || style.Name == "h3 Section Title")
                    {
                        style.Name = StyleNames.SectionTitle.AliasName;
                        result = update = true;
                    }
                    if (style.Name == "Map Title" || style.Name == "h4 Map Title")
                    {
                        style.Name = StyleNames.MapTitle.AliasName;
                        result = update = true;
                    }
                }
                // Runs after the renames, because it looks up the map title by its alias name.
                if (UpdateContinuedStyles(fontSet))
                    result = update = true;
                if (update)
                {
                    Save(fontSet);
                    update = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the right, bottom and left borders of the block line style and creates a
        /// continued block line style when the set has none. Returns true on any change; a set
        /// whose block line style is missing or not a FontSet.Style is left alone.
        /// </summary>
        private bool UpdateLinesStyle(FontSet fontSet)
        {
            
            var style = fontSet.Styles.Where(s => s.Name == StyleNames.BlockLine).FirstOrDefault();
            if (style == null) return false;
            var block = style as FontSet.Style;
            if (block == null) return false;
            
            bool result = false;
            if (block.RightBorder.IsSet || block.BottomBorder.IsSet || block.LeftBorder.IsSet)
            {
                block.RightBorder.IsSet = false;
                block.BottomBorder.IsSet = false;
                block.LeftBorder.IsSet = false;
                result = true;
            }
            var blockContinued = fontSet.Styles.Where(s => s.Name == StyleNames.BlockLineContinued).FirstOrDefault() as FontSet.Style;
            var memoStyle = fontSet.Styles.Where(s => s.Name == StyleNames.MemoLine).FirstOrDefault() as FontSet.Style;
            if (blockContinued == null)
            {
                // The copy is taken after the borders are cleared, so the new continued style
                // starts with those three borders cleared too.
                blockContinued = IOHelper.Clone(block);
                blockContinued.Name = StyleNames.BlockLineContinued.ToString();
                fontSet.Styles.Add(blockContinued);
                // Only when the continued style is newly created does the memo line style take its
                // font, colour and horizontal alignment, and only if any of the three differ.
                if(memoStyle != null && 
                       !(IOHelper.Equals(memoStyle.Font, blockContinued.Font) 
                      && IOHelper.Equals(memoStyle.Color, blockContinued.Color)
                      && memoStyle.Paragraph?.HorizontalAlign == blockContinued.Paragraph?.HorizontalAlign))
                {
                    memoStyle.Font = blockContinued.Font;
                    memoStyle.Color = blockContinued.Color;
                    memoStyle.Paragraph.HorizontalAlign = blockContinued.Paragraph.HorizontalAlign;
                }
                // Creating the continued style counts as a change even when no border was set.
                return true;
            }
            else return result;
        }

        /// <summary>
        /// Copies the map title and block label styles, found in the Heading or Custom group by
        /// alias name, onto their Continued group counterparts. Nothing happens unless all four
        /// styles exist. Both copies run before their results are combined, so one change does not
        /// skip the other.
        /// </summary>
        private bool UpdateContinuedStyles(FontSet fontSet)
        {
            var map = fontSet.Styles.Where(s => 
                                  (s.Group== FontSet.TypeGroup.Heading || s.Group== FontSet.TypeGroup.Custom) 
                                  && s.Name == StyleNames.MapTitle.AliasName)
                                 .FirstOrDefault() as FontSet.Style;
            var block = fontSet.Styles.Where(s => 
                                 (s.Group== FontSet.TypeGroup.Heading || s.Group== FontSet.TypeGroup.Custom) 
                                 && s.Name == StyleNames.BlockLabel.AliasName)
                                .FirstOrDefault() as FontSet.Style;
            var continuedMap = fontSet.Styles.FindIndex(s => s.Group == FontSet.TypeGroup.Continued && s.Name == StyleNames.MapTitleContinued.Name);
            var continuedBlock = fontSet.Styles.FindIndex(s => s.Group == FontSet.TypeGroup.Continued && s.Name == StyleNames.BlockLabelContinued.Name);

            if (!(map == null || block == null || continuedMap == -1 || continuedBlock == -1))
            {
                var updatedMap = UpdateStyle((FontSet.Style)fontSet.Styles[continuedMap], map);
                var updatedBlock = UpdateStyle((FontSet.Style)fontSet.Styles[continuedBlock], block);
                return updatedMap || updatedBlock;
            }
            else return false;
        }

        /// <summary>
        /// Returns false and leaves oldStyle untouched when colour, font, paragraph and all four
        /// borders already match; otherwise overwrites all seven from newStyle and returns true.
        /// </summary>
        private bool UpdateStyle(FontSet.Style oldStyle, FontSet.Style newStyle)
        {
            if (oldStyle.Color == newStyle.Color && IOHelper.Equals(oldStyle.Font, newStyle.Font) &&
                IOHelper.Equals(oldStyle.Paragraph, newStyle.Paragraph))
            {
                if (IOHelper.Equals(oldStyle.LeftBorder, newStyle.LeftBorder) &&
                    IOHelper.Equals(oldStyle.TopBorder, newStyle.TopBorder) &&
                    IOHelper.Equals(oldStyle.RightBorder, newStyle.RightBorder) &&
                    IOHelper.Equals(oldStyle.BottomBorder, newStyle.BottomBorder))
                    return false;

            }

            oldStyle.Color = newStyle.Color;
            oldStyle.Font = newStyle.Font;
            oldStyle.Paragraph = newStyle.Paragraph;
            oldStyle.LeftBorder = newStyle.LeftBorder;
            oldStyle.TopBorder = newStyle.TopBorder;
            oldStyle.RightBorder = newStyle.RightBorder;
            oldStyle.BottomBorder = newStyle.BottomBorder;
            return true;


        }

        /// <summary>
        /// Looks the style up by the alias of name, returning null when absent.
        /// </summary>
        public FontSet.StyleBase Find(FontSet set, StyleName name)
        {
            var alias = StyleNames.GetAliasof(name);
            return set.Styles.FirstOrDefault(x => x.Name == alias);
        }

        /// <summary>
        /// Reads the built-in set from program data once and merges it into every set whose
        /// Location is not Builtin.
        /// </summary>
        public static void UpdateToCurrentVersion(List<FontSet> sets)
        {
            var standard = (FontSet)ReadFontSet(StoreLocation.ProgFilesData, null);
            foreach (var item in sets)
            {
                var splPath = SettingsManager.LocationOf(item, item.Name);
                if (item.Location == "Builtin")
                    continue;

                UpdateToCurrentVersion(item, standard, splPath);
            }
        }

        /// <summary>
        /// Unlike the FontSet overload, each item is first read from its own location by name, and
        /// the merge works on that freshly read set.
        /// </summary>
        public static void UpdateToCurrentVersion(List<NamedItemBase> sets)
        {
            var standard = (FontSet)ReadFontSet(StoreLocation.ProgFilesData, null);
            foreach (var item in sets)
            {
                var splPath = SettingsManager.LocationOf<FontSet>(item, item.Name);
                if (item.Location == "Builtin")
                    continue;
                var set = ReadFontSet(splPath, item.Name);
                UpdateToCurrentVersion(set, standard, splPath);
            }
        }

        /// <summary>
        /// A set named DefaultName only gets its block width filled; any other set is merged with
        /// the built-in set, read again through ReadFontSet on each call.
        /// </summary>
        private static void UpdateToCurrentVersion(FontSet fontSet)
        {
            if (fontSet.Name == DefaultName)
            {
                SetBlockWidth(fontSet);
                return;
            }
            var splPath = SettingsManager.LocationOf(fontSet,fontSet.Name);
            var standard = (FontSet)ReadFontSet(StoreLocation.ProgFilesData, null);
            UpdateToCurrentVersion(fontSet, standard, splPath);
        }

        /// <summary>
        /// Adds styles and table styles that are missing by name; existing styles are kept, except
        /// that null table borders take the built-in values. The added styles are copies of those
        /// in the built-in set.
        /// </summary>
        private static void UpdateToCurrentVersion(FontSet custom, FontSet standard, string fontsetpath)
        {
            // Styles are taken from a clone of standard rather than from the instance the caller
            // reuses for each set in a list.
            standard = IOHelper.Clone(standard);
            foreach (var style in standard.Styles)
            {
                if (custom.Styles.FindIndex(x => x.Name == style.Name) < 0)
                    custom.Styles.Add(style);
            }

            // Runs after the merge, so a block label just copied from the built-in set also gets a
            // width when it has none.
            SetBlockWidth(custom);

            foreach (var style in standard.TableStyles)
            {
                var found = custom.TableStyles.FindIndex(x => x.Name == style.Name);
                if (found < 0)
                    custom.TableStyles.Add(style);
                else
                {
                    var m = custom.TableStyles[found];
                    if (m.InnerBorder == null)
                        m.InnerBorder = style.InnerBorder;
                    if (m.OuterBorder == null)
                        m.OuterBorder = style.OuterBorder;
                }
            }
        }

        /// <summary>
        /// An existing width is kept, even zero. SingleOrDefault throws if two styles share the
        /// block label alias name.
        /// </summary>
        private static void SetBlockWidth(FontSet fontSet)
        {
            var style = fontSet.Styles.Where(s => s.Name == StyleNames.BlockLabel.AliasName).SingleOrDefault() as FontSet.Style;
            if (style != null && style.Paragraph != null && style.Paragraph.Width == null)
                style.Paragraph.Width = _settings.BlockLabelWidth;
        }

        public static FontSet ReadFontSet(StoreLocation locn, string splName)
        {
            var fontSet = StoreHelper.ReadFrom<FontSet>(locn, splName);
            UpdateToCurrentVersion(fontSet);
            return fontSet;
        }

        public static FontSet ReadFontSet(string fileName, string splName)
        {
            var fontSet = StoreHelper.ReadFrom<FontSet>(fileName, splName);
            UpdateToCurrentVersion(fontSet);
            return fontSet;
        }

        /// <summary>
        /// Returns null for a null or empty name; otherwise the first loaded set with that exact
        /// name.
        /// </summary>
        private FontSet HasSet(string name) =>
            !string.IsNullOrEmpty(name) ? FontSets.FirstOrDefault(x => x.Name == name) : null;

        /// <summary>
        /// Order matters: _settings is refreshed before any SetBlockWidth call, saved updates are
        /// reloaded before the in-memory merge, and the flags are set last on the final objects.
        /// </summary>
        public FontSetManager()
        {
            _settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            FontSets = SettingsManager.GetStylesets();

            
            if (UpdateStyles(FontSets))
            {
                FontSets = null;
                FontSets = SettingsManager.GetStylesets();
            }

            UpdateToCurrentVersion(FontSets);

            FontSet current;
            // A name that matches no loaded set marks nothing as default.
            var setName = SystemDefaultFontSetName ?? _settings.DefaultFontSetName;
            if ((current = HasSet(setName)) != null)
                current.IsDefault = true;

            // GetDocSettings is an optional delegate; when it is unset or returns null, no set is
            // marked as the document's.
            if (StoreInfo.GetDocSettings != null)
            {
                var fsSettings = StoreInfo.GetDocSettings();
                if (fsSettings != null && (current = HasSet(fsSettings.FontSetName)) != null)
                    current.IsDocument = true;
            }
        }

    }
}
