/*
 * Decides which paragraph styles are allowed at a document position, and reports structural errors
 * in a parsed document. GetStyles picks the allowed set from the Context's block and table
 * position. ValidateStyle checks the context's style against that set, and SetValid stores the set
 * on the context. ScanDocument walks the element tree depth first, flagging unknown items and each
 * parent's misplaced elements.
 */
using TorlaRio.Core;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.FSPro.Validations
{
  public static class ValidationEngine
  {
    public static bool ValidateStyle(Context context , bool useInvariantStyleName = false)
    {
      // Outside a block, any style name containing "TOC " and a digit from 1 to 9, such as "TOC
      // 2", is accepted before any set lookup. The regex is unanchored.
      if (!context.InBlock)
      {
        var regex = new System.Text.RegularExpressions.Regex("TOC [1-9]");
        if (!string.IsNullOrEmpty(context.StyleName) && regex.Matches(context.StyleName).Count > 0)
        {
          return true;
        }
      }
      // This path compares invariant names, so only InvariantName values must agree. A name that
      // does not resolve, or an empty set, fails.
      if (useInvariantStyleName)
      {
        StyleName str1 = StyleNames.GetStyleFromInvariantName(context.StyleName);
        StyleName[] styles = GetStyles(context);
        if (str1 == null || styles == null || styles.Count<StyleName>() == 0)
          return false;
        return styles.Select(s => s.InvariantName).Contains(str1.InvariantName);
      }
      StyleName style = StyleNames.GetStyle(context.StyleName);
      StyleName[] styles1 = GetStyles(context);
      if (styles1 == null || styles1.Count<StyleName>() == 0)
        return false;
      return styles1.Contains(style);
    }

    public static void SetValid(Context context)
    {
      context.ValidStyles = GetStyles(context);
    }

    private static StyleName[] GetStyles(Context context)
    {
      StyleName style = StyleNames.GetStyle(context.StyleName);
      if (!context.InBlock)
        return StyleGroups.OutsideBlock.Include(StyleNames.BlockLine, StyleNames.Normal, StyleNames.BlockLineContinued);
      // Order matters: column 1 of row 2 is tested before column 1 in general, so that cell gets
      // InsideBlockTable and not the column-1 set.
      if (context.TableLevel == 1)
      {
        if (context.TableColumn == 1 && context.TableRow == 2)
          return StyleGroups.InsideBlockTable;
        if (context.TableColumn == 1)
          return StyleGroups.InsideBlockTableCol1;
        return StyleGroups.InsideBlockTable.Include(StyleNames.CurrentFontsetsCustomStyles());
      }
      // Table levels other than 1 use the header-row set for row 1 or header cells and the
      // data-row set otherwise. Both add the current fontset's custom styles.
      if (context.TableRow == 1 || context.InTableHeader)
        return StyleGroups.InsideTableRow1.Include(StyleNames.CurrentFontsetsCustomStyles());
      return StyleGroups.InsideTableDataRowLevel1.Include(StyleNames.CurrentFontsetsCustomStyles());
    }

    private static StyleName[] Include(
      this StyleName[] basic,
      params StyleName[] extra)
    {
      // Union keeps the base order, appends the extra styles and drops duplicates.
      return basic.Union(extra).ToArray();
    }

    public static void ScanDocument(FSProDocument doc)
    {
      Scan(doc , doc.Children);
    }

    private static void Scan(DocParentElement par, IEnumerable<DocElement> els)
    {
      foreach (DocElement docElement in els)
        Scan(docElement);
    }

    private static void Scan(DocElement el)
    {
      if (el is FSProDocument.UnknownItem)
        el.AddError(Messages.UnknownStyle , Translation.Literal(el.Name));
      if (!(el is DocParentElement par))
        return;
      Scan(par , par.Children);
      Misplaced(par , par.MisplacedElements);
    }

    private static void Misplaced(DocElement par , IEnumerable<DocElement> els)
    {
      if (els == null)
        return;
      foreach (DocElement e in els)
      {
        string name = e.Name;
        DocElement existingstyle = null;
        // The loop keeps the last child with the same name, and that child's location is reported
        // as where the style already appears.
        foreach (DocElement docElement in par.Children)
        {
          if (docElement.Name == name)
            existingstyle = docElement;
        }
        e.AddError(Messages.AftStyleMisplaced , Translation.Literal(name) ,Arg.Literal(existingstyle.ScanLocationName()));
      }
    }
  }
}
