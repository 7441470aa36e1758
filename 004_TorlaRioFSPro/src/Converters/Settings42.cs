/*
 * Converts settings from the 4.2 legacy objects into current store types: paragraph styles become
 * a FontSet, table definitions become FSProTable lists, and the wizard document list becomes
 * WizardDoc entries. Each legacy source fills a row-by-column object array. The Read* methods walk
 * that array with the typed cell readers at the bottom, using fixed column indexes. CheckImport
 * runs the three imports in a fixed order against the default legacy locations and saves each
 * result to the default store. The public Import* methods instead read a given file and return
 * only what the user added, without saving.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Legacy;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace TorlaRio.FSPro.Converters
{
    public static class Settings42
    {
        public static void CheckImport()
        {
            // When the legacy folder tree is absent the method returns before any import, so no
            // default in the store is written.
            string folder = FSCore4.Config.FSProFolderTree(false, false);
            if (!Directory.Exists(folder)) return;

            // The order is styles, then tables, then wizard documents, and each import saves its
            // own result, so an exception in a later one leaves the earlier ones already saved.
            ImportStyles();
            ImportTables();
            ImportWizard();
        }

        /// <summary>
        /// Reads styles from a given exported file rather than the default location; unlike
        /// ImportStyles it does not rename the set, adjust Block Line, write CSS or save.
        /// </summary>
        public static FontSet ImportStyle(string source)
        {
            var styles = new FSIMIStyles();
            styles.ImportFromFile = source;
            styles.GetAllStylesList();

            return ReadStyles(styles.StylesCount, (object[,])styles.StylesInfo);
        }

        /// <summary>
        /// Reads only the remote table rows of the given file, then keeps just the tables whose
        /// type came out as user-defined, so built-in table kinds are dropped.
        /// </summary>
        public static List<FSProTable> ImportTables(string source)
        {
            var info = new FSTablesInfo();
            info.ImportFromFile = source;
            info.GetAllTablesList();

            var all = ReadTables(info.RemoteTablesCount, (object[,])info.RemoteTablesInfo, info);
            all.RemoveAll(x => !x.IsUserDefined);
            return all;
        }

        /// <summary>
        /// Filters after the full multi-language merge, keeping only templates whose row marks them
        /// as not built in.
        /// </summary>
        public static List<WizardDoc> ImportTemplates(string source)
        {
            var all = ImportWizard(source);
            all.RemoveAll(x => x.IsBuiltin);
            return all;
        }

        /// <summary>
        /// Builds the document list from English rows, then adds to each document the translation
        /// from every other language whose row has the same key name. Only the English list comes
        /// from filePath; the other languages are read with a null path. With no filePath the
        /// merged list is also saved to the default store.
        /// </summary>
        private static List<WizardDoc> ImportWizard(string filePath = null)
        {
            int count;
            string[,] data = FSWizard.FSWizard41.LoadWizardItemList(Languages.EnglishUS.LegacyCode, out count, filePath);
            List<WizardDoc> list = ReadWizardDocs(count, data, Languages.EnglishUS);
            foreach (var lang in Languages.All)
            {
                // Reference comparison skips English, which already forms the base list.
                if ((object)lang == (object)Languages.EnglishUS) continue;

                data = FSWizard.FSWizard41.LoadWizardItemList(lang.LegacyCode, out count, null);
                List<WizardDoc> other = ReadWizardDocs(count, data, lang);
                foreach (var doc in list)
                {
                    // Matching uses the key Name from column 8, not the translated display name; a
                    // document with no match in a language simply lacks that translation.
                    var tran = other.FirstOrDefault(x => x.Name == doc.Name);
                    if (tran != null)
                    {
                        // Each list from ReadWizardDocs holds exactly one translation per
                        // document, so index 0 is that language's entry.
                        doc.Translations.Add(tran.Translations[0]);
                    }
                }
            }
            if (filePath == null)
            {
                StoreHelper.SaveToDefault(list);
            }
            return list;
        }

        /// <summary>
        /// Turns each row into a document with one translation in lang; the string[,] reaches the
        /// object[,] cell readers through array covariance. Column map: 8 key name, 2 file path, 1
        /// description, 0 display name, 7 display order, 4 font set, 9 built-in flag.
        /// </summary>
        private static List<WizardDoc> ReadWizardDocs(int count, string[,] data, Language lang)
        {
            var list = new List<WizardDoc>();
            for (int i = 0; i < count; i++)
            {
                var doc = new WizardDoc
                {
                    Name = StringOf(data, i, 8),
                };
                // Rows with no key name are dropped, so the result can be shorter than count.
                if (string.IsNullOrEmpty(doc.Name)) continue;

                // Only the file name is kept, e.g. "C:\Docs\Intro.doc" becomes "Intro.doc";
                // DoWizards later finds the archive entry by this name.
                doc.FileName = Path.GetFileName(StringOf(data, i, 2));

                var tran = new WizardDoc.Translation();
                tran.Description = StringOf(data, i, 1);
                tran.Name = StringOf(data, i, 0);
                tran.LanguageCode = lang.LegacyCode;
                doc.Translations = new List<WizardDoc.Translation> { tran };

                doc.DisplayOrder = IntOf(data, i, 7);
                doc.FontSet = StringOf(data, i, 4);
                // An empty font set cell is stored as null rather than as an empty name.
                doc.FontSet = !string.IsNullOrEmpty(doc.FontSet) ? doc.FontSet : null;

                doc.IsBuiltin = BoolOf(data, i, 9);
                list.Add(doc);
            }
            return list;
        }

        /// <summary>
        /// Remote rows are always read; local rows are appended only when data is not kept under
        /// the solution root, and the combined list replaces the default table store.
        /// </summary>
        private static void ImportTables()
        {
            var info = new FSTablesInfo();
            info.GetAllTablesList();

            var all = ReadTables(info.RemoteTablesCount, (object[,])info.RemoteTablesInfo, info);
            if (!StoreRegistry.UseSolnRootForData)
            {
                // Local rows use NewLocalTablesCount as their row count.
                all.AddRange(ReadTables(info.NewLocalTablesCount, (object[,])info.LocalTablesInfo, info));
            }
            StoreHelper.SaveToDefault(all);
        }

        /// <summary>
        /// Builds one table per named row; column details are not in the row array but are asked of
        /// info by table name and 1-based column number.
        /// </summary>
        private static List<FSProTable> ReadTables(int length, object[,] data, FSTablesInfo info)
        {
            var all = new List<FSProTable>();
            for (int i = 0; i < length; i++)
            {
                var tbl = new FSProTable { Name = StringOf(data, i, 0) };
                if (string.IsNullOrEmpty(tbl.Name)) continue;

                // Any type other than "custom" falls back to a name lookup: "IfThen" lowercases to
                // "ifthen" and maps to IfThen, while an unknown name becomes TwoColumn.
                var name = StringOf(data, i, 0);
                // A table the user made is marked "custom" by 4.2 and has a name of its own
                tbl.Type = StringOf(data, i, 3) == "custom" ? FSProTable.TableType.UserDefined : Helper.TableType(name);

                string align = StringOf(data, i, 5);
                // Either of the two legacy alignment values marks the table as oversized; any
                // other value, including an empty cell, does not.
                tbl.IsOversized = align == "outsideblock" || align == "oversized";

                tbl.ShowBorders = BoolOf(data, i, 8);
                tbl.NumberOfColumns = IntOf(data, i, 9);
                tbl.NumberOfRows = IntOf(data, i, 11);
                tbl.RowHeight = IntOf(data, i, 12);

                tbl.Columns = new System.Collections.ObjectModel.ObservableCollection<FSProTable.Column>();

                // Column numbers start at 1 and are converted to byte, so Convert.ToByte succeeds
                // only while the count stays within 255.
                for (int j = 1; j <= tbl.NumberOfColumns; j++)
                {
                    var col = Convert.ToByte(j);
                    var column = new FSProTable.Column();
                    var alignment = info.get_ColumnAlignment(col, tbl.Name);
                    column.Alignment = Helper.GetHAlignment(alignment);

                    column.Caption = info[col, tbl.Name, false, false];
                    var width = info.get_ColumnWidthPct(col, tbl.Name, false, false);
                    // A missing width counts as 1; otherwise decimal.Parse uses the current
                    // culture, so "33.5" parses only where the point is the decimal separator.
                    column.Width = string.IsNullOrEmpty(width) ? 1 : decimal.Parse(width);

                    // A column counts as built in exactly when the legacy source gave it a
                    // caption.
                    column.IsBuiltin = !string.IsNullOrEmpty(column.Caption);

                    tbl.Columns.Add(column);
                }

                all.Add(tbl);
            }

            return all;
        }

        /// <summary>
        /// Reads from the default location, turns the result into the built-in Default set, writes
        /// its CSS, then saves it to the default store.
        /// </summary>
        private static void ImportStyles()
        {
            var styles = new FSIMIStyles();
            styles.GetAllStylesList();

            var set = ReadStyles(styles.StylesCount, (object[,])styles.StylesInfo);
            AdjustDefault(set);

            StyleToCss.Save(set);

            StoreHelper.SaveToDefault(set);
        }

        /// <summary>
        /// Renames the set to Default and overwrites the left indent read for the Block Line style
        /// with BlockLineParagraphLeftIndent.
        /// </summary>
        private static void AdjustDefault(FontSet set)
        {
            set.Name = "Default";
            set.IsBuiltin = true;

            var blockLine = set.Styles.Find(x => x.Name == "Block Line") as FontSet.Style;
            blockLine.Paragraph.Indent.Left.Value = BlockLineParagraphLeftIndent;
        }

        /// <summary>
        /// Walks style rows, skipping unnamed and removed ones, and fills font, paragraph, color,
        /// indent, top border and list data from fixed columns. Each row that carries any list data
        /// also yields a "Numbered List N" clone. The clones are added to Styles only after every
        /// row is read, and then both lists are sorted.
        /// </summary>
        private static FontSet ReadStyles(int count, object[,] data)
        {
            var set = new FontSet();
            var numberedVariants = new List<FontSet.Style>();
            for (int i = 0; i < count; i++)
            {
                var name = StringOf(data, i, 0);
                if (string.IsNullOrEmpty(name) || RemovedStyles.Contains(name)) continue;

                var style = new FontSet.Style 
                {
                    Name = name,
                    IsBuiltin = true,
                    TopBorder = new FontSet.BorderInfo(),
                    BottomBorder = new FontSet.BorderInfo(),
                    LeftBorder = new FontSet.BorderInfo(),
                    RightBorder = new FontSet.BorderInfo(),
                };

                style.BaseStyle = StringOf(data, i, 1);
                style.NextParaStyle = StringOf(data, i, 2);

                // Underline is on for any column 7 value other than "none", including a null cell.
                style.Font = new FontSet.FontData
                            {
                                Name = StringOf(data, i, 3),
                                Size = FloatOf(data, i, 4),
                                Bold = BoolOf(data, i, 5),
                                Italic = BoolOf(data, i, 6),
                                Underline = StringOf(data, i, 7) != "none",
                            };
                // LineSpacing maps "double" to 2 and "1.5 lines" to 1.5; every other value,
                // including null, gives single spacing.
                style.Paragraph = new FontSet.ParaInfo
                                {
                                    HorizontalAlign = StringHelper.ParseEnum<HAlignment>(StringOf(data, i, 8), true),
                                    Spacing = new FontSet.Spacing
                                                {
                                                    Before = new MeasureSize(FloatOf(data, i, 9)),
                                                    After = new MeasureSize(FloatOf(data, i, 10)),
                                                    LineSpacing = Helper.LineSpacing(StringOf(data, i, 16)),
                                                },
                                };

                // Columns 11 to 13 hold red, green and blue, and Color.FromArgb throws unless each
                // is between 0 and 255.
                style.Color = Color.FromArgb(IntOf(data, i, 11), IntOf(data, i, 12), IntOf(data, i, 13));
                style.BuiltInLevel = IntOf(data, i, 18);

                style.Paragraph.Indent = new FontSet.Indent
                                            {
                                                Left = new MeasureSize(FloatOf(data, i, 22)),
                                                Right = new MeasureSize(FloatOf(data, i, 23)),
                                            };
                // Hanging data is used only when both the kind (24) and the amount (25) are
                // filled. IsHanging is true only for "hanging"; any other kind still stores the
                // amount. Otherwise HangingBy is set to zero.
                if (!string.IsNullOrEmpty(StringOf(data, i, 24)) && !string.IsNullOrEmpty(StringOf(data, i, 25)))
                {
                    style.Paragraph.Indent.IsHanging = StringOf(data, i, 24) == "hanging";
                    style.Paragraph.Indent.HangingBy = new MeasureSize(FloatOf(data, i, 25));
                }
                else
                {
                    style.Paragraph.Indent.HangingBy = new MeasureSize(0);
                }

                // Only the top border is read from the row, and the other three keep the empty
                // BorderInfo from the initializer. Its width in column 15 is rounded to the
                // nearest line width. Its color needs all of columns 19 to 21 and falls back to
                // black.
                var hasUpperBorder = !string.IsNullOrEmpty(StringOf(data, i, 14));
                if (hasUpperBorder)
                {
                    var topBorder = new FontSet.BorderInfo
                    {
                        IsSet = true,
                        Style = FontSet.BorderStyle.Solid,
                        Width = UnitConverters.RoundToNearestLineWidth(FloatOf(data, i, 15)),
                    };
                    if (!string.IsNullOrEmpty(StringOf(data, i, 19)) && !string.IsNullOrEmpty(StringOf(data, i, 20)) && !string.IsNullOrEmpty(StringOf(data, i, 21)))
                    {
                        topBorder.Color = Color.FromArgb(IntOf(data, i, 19), IntOf(data, i, 20), IntOf(data, i, 21));
                    }
                    else
                    {
                        topBorder.Color = Color.Black;
                    }
                    style.TopBorder = topBorder;
                }
                
                // listStyle stays null unless the symbol (26), bullet indent (28) or tab spacing
                // (29) column is filled; each check creates it only on first need, so later
                // columns add to the same object.
                FontSet.ListStyle listStyle = null;
                if (!string.IsNullOrEmpty(StringOf(data, i, 26)))
                {
                    listStyle = listStyle ?? new FontSet.ListStyle();
                    listStyle.Symbol = new FontSet.Symbol(StringOf(data, i, 26), IntOf(data, i, 27));
                }
                if (!string.IsNullOrEmpty(StringOf(data, i, 28)))
                {
                    listStyle = listStyle ?? new FontSet.ListStyle();
                    listStyle.BulletIndent = new MeasureSize(FloatOf(data, i, 28));
                }
                if (!string.IsNullOrEmpty(StringOf(data, i, 29)))
                {
                    listStyle = listStyle ?? new FontSet.ListStyle();
                    listStyle.TabSpaceAfter = new MeasureSize(FloatOf(data, i, 29));
                    // Column 30 is read only when column 29 is filled.
                    listStyle.HangingBy = new MeasureSize(FloatOf(data, i, 30));
                }
                if (listStyle != null)
                {
                    int level;
                    // The level comes from the last two characters of the name. "Bullet 2" gives "
                    // 2", which int.TryParse accepts despite the leading space, so the level is 2.
                    // "List 12" gives 12, and a name ending in letters falls back to 1.
                    if (!int.TryParse(style.Name.Substring(style.Name.Length - 2), out level)) level = 1;

                    listStyle.Level = level;
                    // A list with no symbol is treated as ordered.
                    listStyle.IsOrdered = listStyle.Symbol == null;

                    // The clone is taken before listStyle is attached, and its ListStyle is then
                    // replaced with a plain numbered one at the same level, with indents from
                    // SetDefaultNumbered.
                    var num1 = IOHelper.Clone(style);
                    // Clones are held apart so they bypass the Group split below and always land
                    // in Styles.
                    numberedVariants.Add(num1);   
                    num1.Name = "Numbered List " + level.ToString();
                    num1.ListStyle = new FontSet.ListStyle
                    {
                        IsOrdered = true,
                        NumberType = FontSet.NumberType.Number,
                        Level = level,
                        NumberFormat = string.Empty,
                    };
                    SetDefaultNumbered(num1.ListStyle);

                    style.ListStyle = listStyle;
                }

                // The style's Group decides whether it goes to CustomStyles or to the main Styles
                // list.
                if (style.Group == FontSet.TypeGroup.Custom)
                {
                    set.CustomStyles.Add(style);
                }
                else
                {
                    set.Styles.Add(style);
                }
            }
            foreach (var num1 in numberedVariants)
            {
                set.Styles.Add(num1);
            }
            // Sorting runs after the clones are appended, so their final position follows
            // FontSet.Sort and not read order.
            FontSet.Sort(set.Styles);
            FontSet.Sort(set.CustomStyles);
            return set;
        }

        /// <summary>
        /// Sets fixed indents for numbered levels 1 to 3, where each level's bullet starts at the
        /// previous level's tab stop; e.g. level 2 gets bullet 0.12, tab and hanging 0.25. Any
        /// other level leaves these values as the new ListStyle had them.
        /// </summary>
        private static void SetDefaultNumbered(FontSet.ListStyle s)
        {
            switch (s.Level)
            {
                case 1:
                    s.BulletIndent = new MeasureSize(0);
                    s.TabSpaceAfter = new MeasureSize(0.12f);
                    s.HangingBy = new MeasureSize(0.12f);
                    break;
                case 2:
                    s.BulletIndent = new MeasureSize(0.12f);
                    s.TabSpaceAfter = new MeasureSize(0.25f);
                    s.HangingBy = new MeasureSize(0.25f);
                    break;
                case 3:
                    s.BulletIndent = new MeasureSize(0.25f);
                    s.TabSpaceAfter = new MeasureSize(0.37f);
                    s.HangingBy = new MeasureSize(0.37f);
                    break;
            }

        }

        private static bool BoolOf(object[,] data, int row, int index)
        {
            // Convert.ToBoolean turns a null cell into false and parses "True" or "False" text
            // ignoring case; other text throws FormatException.
            return Convert.ToBoolean(data[row, index]);
        }

        private static decimal DecimalOf(object[,] data, int row, int index)
        {
            return Convert.ToDecimal(data[row, index]);
        }
         
        /// <summary>
        /// Measurements may carry a point suffix: "12 pt" contains "pt", is split at the first
        /// space, and "12" converts to 12f. Plain numbers convert directly with the current
        /// culture.
        /// </summary>
        private static float FloatOf(object[,] data, int row, int index)
        {
            var v = data[row, index];
            if (v.ToString().Contains("pt"))
            {
                v = v.ToString().Split(' ')[0];
            }
            return Convert.ToSingle(v);
        }

        private static int IntOf(object[,] data, int row, int index)
        {
            // A null cell gives 0, and numeric text is parsed with the current culture.
            return Convert.ToInt32(data[row, index]);
        }

        private static string StringOf(object[,] data, int row, int index)
        {
            // Uses a cast rather than a conversion, so null stays null and a non-string cell
            // throws InvalidCastException.
            return (string)data[row, index];
        }

        /// <summary>
        /// Style rows with these names are skipped in ReadStyles and never reach any FontSet.
        /// </summary>
        private static readonly List<string> RemovedStyles
            = new List<string>() 
                { 
                    "Continued On Next Page", "Embedded Text" 
                };
        /// <summary>
        /// Left indent that AdjustDefault writes into the Block Line style of the Default set.
        /// </summary>
        public static readonly float BlockLineParagraphLeftIndent = 86f;

        /// <summary>
        /// Lookup tables for legacy alignment, table kind and line spacing text. The static
        /// constructor fills the dictionaries before first use, and ReInitData rebuilds them from
        /// scratch.
        /// </summary>
        private static class Helper
        {
            private static Dictionary<string, HAlignment> haligns;
            private static Dictionary<string, FSProTable.TableType> tbltypes;

            static Helper()
            {
                ReInitData();    
            }

            public static void ReInitData()
            {
                haligns = new Dictionary<string, HAlignment>
                {
                    { "left", HAlignment.Left },
                    { "center", HAlignment.Center },
                    { "right", HAlignment.Right },
                };
                tbltypes = new Dictionary<string, FSProTable.TableType>
                {
                    { "onecolumntable", FSProTable.TableType.OneColumn },
                    { "twocolumntable", FSProTable.TableType.TwoColumn },
                    { "threecolumntable", FSProTable.TableType.ThreeColumn },
                    { "fourcolumntable", FSProTable.TableType.FourColumn },
                    { "fourcolumnoversizedtable", FSProTable.TableType.FourColumnOversized },
                    { "partfunction", FSProTable.TableType.PartFunction },
                    { "topicseepage", FSProTable.TableType.TopicSeePage },
                    { "ifthen", FSProTable.TableType.IfThen },
                    { "stagedescription", FSProTable.TableType.StageDescription },
                    { "whenthen", FSProTable.TableType.WhenThen },
                    { "stepaction", FSProTable.TableType.StepAction },
                };            
            }

            public static HAlignment GetHAlignment(string al)
            {
                // Input is lowercased, so "Center" and "CENTER" both match; unknown text gives
                // Left.
                al = al.ToLower();
                if (haligns.ContainsKey(al))
                {
                    return haligns[al];
                }
                return HAlignment.Left;
            }

            public static FSProTable.TableType TableType(string functionname)
            {
                // Names are lowercased before lookup, e.g. "StepAction" matches "stepaction"; any
                // name not in the table becomes TwoColumn.
                functionname = functionname.ToLower();

                if (tbltypes.ContainsKey(functionname))
                {
                    return tbltypes[functionname];
                }
                return FSProTable.TableType.TwoColumn;
            }

            public static float LineSpacing(string val)
            {
                // Matching is exact and case-sensitive, so "Double" falls to the default of 1.
                switch (val)
                {
                    case "double": return 2;
                    case "1.5 lines": return 1.5f;
                    default: return 1;
                }
            }
        }
    }
}
