/*
 * Reads and writes managed-metadata keywords on SharePoint list items through the client object
 * model, and maps reserved tag strings to ReusableItemType values. SetTaxKeywordValue first makes
 * sure the keyword field exists on the item's list. It then resolves each string to a term,
 * creating any missing term, and writes all of them as one serialized value collection. Terms come
 * from GetTermSet, which uses the store's keywords term set unless the static TermSetName names a
 * set in the site collection group. Every query run here goes through ExecuteWithProxy, and the
 * static field and term set names are shared by all callers.
 */
using System;
using TorlaRio.Core.Helpers;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Enums;

namespace SharePoint.Integration.Lib
{
  public class KeywordsManager
  {
    /// <summary>
    /// Internal name or title of the keyword field, set to "TaxKeyword" by the static constructor
    /// and read by every field lookup and by GetFileTags.
    /// </summary>
    private static string _taxKeywordFieldName;

    public static string TaxKeywordFieldName {
      get
      {
        return _taxKeywordFieldName;
      }
      set
      {
        _taxKeywordFieldName = value;
      }
    }
    /// <summary>
    /// Null or empty selects the store's keywords term set; any other value names a term set in the
    /// site collection group.
    /// </summary>
    private static string _termSetName;

    public static string TermSetName {
      get
      {
        return _termSetName;
      }
      set
      {
        _termSetName = value;
      }
    }

    /// <summary>
    /// Language code used both to match term labels and to create new terms.
    /// </summary>
    private const int DefaultLanguage = 1033;
    private const string TaxonomyGuidLabelDelimiter = "|";

    /// <summary>
    /// Reserved tag per reusable item type; GetTags removes these names from the keywords it
    /// returns.
    /// </summary>
    public static Dictionary<ReusableItemType, string> ReusableTypeTags = new Dictionary<ReusableItemType, string>();

    static KeywordsManager()
    {
      TaxKeywordFieldName = "TaxKeyword";
      TermSetName = null;

      ReusableTypeTags.Add(ReusableItemType.Block, "FSPRO_BLOCK");
      ReusableTypeTags.Add(ReusableItemType.Map, "FSPRO_MAP");
      ReusableTypeTags.Add(ReusableItemType.Chapter, "FSPRO_CHAPTER");
      ReusableTypeTags.Add(ReusableItemType.Part, "FSPRO_PART");
      ReusableTypeTags.Add(ReusableItemType.Section, "FSPRO_SECTION");

    }

    /// <summary>
    /// The inner break only ends the search for the current tag, so a later matching tag overwrites
    /// an earlier one: ["FSPRO_MAP", "x", "FSPRO_BLOCK"] gives Block. Null is returned when no tag
    /// matches.
    /// </summary>
    public static ReusableItemType? DetectReusableItemType(List<string> tags)
    {
      ReusableItemType? result = null;
      foreach (var tag in tags)
      {
        foreach (var ruTag in ReusableTypeTags)
        {
          if (ruTag.Value == tag)
          {
            result = ruTag.Key;
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Each type appears at most once, in dictionary order, however often its tag repeats in the
    /// input.
    /// </summary>
    public static List<ReusableItemType> GetUnitTypes(List<string> tagsStrings)
    {
      List<ReusableItemType> list = new List<ReusableItemType>();
      foreach (var tagRow in ReusableTypeTags)
      {
        if (tagsStrings.Contains(tagRow.Value))
        {
          list.Add(tagRow.Key);
        }
      }
      return list;
    }

    /// <summary>
    /// When the list lacks the keyword field, it is copied from the root web's site columns; the
    /// add and the list load are only queued and are sent with the next executed query.
    /// </summary>
    private static void EnableEnterpriseKeywords(ListItem listItem)
    {
      ClientContext context = listItem.Context as ClientContext;
      List list = listItem.ParentList;
      context.Load(list.Fields);
      context.ExecuteWithProxy();
      Field managedField = list.Fields.GetFieldByInternalName(TaxKeywordFieldName);
      if (managedField == null)
      {
        context.Load(context.Site);
        context.Load(context.Site.RootWeb);
        context.Load(context.Site.RootWeb.Fields);


        context.ExecuteWithProxy();

        Field siteCollection = context.Site.RootWeb.Fields.GetByInternalNameOrTitle(TaxKeywordFieldName);
        list.Fields.Add(siteCollection);
        context.Load(list);
      }
    }

    public static void SetTaxKeywordValue(ListItem item, string[] values)
    {
      
      ClientRuntimeContext context = item.Context;
      List list = item.ParentList;

      // Must run before the lookup below so the field exists on the list.
      EnableEnterpriseKeywords(item);

      Field field = list.Fields.GetByInternalNameOrTitle(TaxKeywordFieldName);
      TaxonomyField taxKeywordField = context.CastTo<TaxonomyField>(field);

      // EnsureKeyword makes several server round trips per value, including re-reading the term
      // set; null terms are dropped.
      List<Term> terms = (from value in values select EnsureKeyword(taxKeywordField, value) into keyworld where keyworld != null select keyworld).ToList();

      // Terms are serialized to the string form the value collection parses; the value is only set
      // on the item object, and no Update or query execution follows here.
      taxKeywordField.SetFieldValueByValueCollection(item,
        new TaxonomyFieldValueCollection(context, GetTermsString(terms), taxKeywordField));
    }

    /// <summary>
    /// Expects the item's field values to be loaded already; an absent or null keyword value gives
    /// an empty list.
    /// </summary>
    public static List<string> GetFileTags(File file)
    {
      object value = null;
      if (file.ListItemAllFields.FieldValues.TryGetValue(TaxKeywordFieldName, out value))
      {
        TaxonomyFieldValueCollection taxValues = (TaxonomyFieldValueCollection)value;
        if (taxValues != null)
        {
          return taxValues.Select(t => t.Label).ToList();
        }
      }
      return new List<string>();
    }

    /// <summary>
    /// Matches labels in the default language, skipping unavailable terms, and returns the first
    /// match; with no match a term is created under a new Guid and loaded so its Name and Id are
    /// readable.
    /// </summary>
    private static Term EnsureKeyword(TaxonomyField taxField, string name)
    {
      ClientContext context = (ClientContext)taxField.Context;
      TaxonomySession taxSession = TaxonomySession.GetTaxonomySession(context);
      TermSet termSet = GetTermSet(context, taxSession);

      LabelMatchInformation lmi = new LabelMatchInformation(context)
      {
        Lcid = DefaultLanguage,
        TrimUnavailable = true,
        TermLabel = name
      };

      TermCollection matchingTerms = termSet.GetTerms(lmi);
      context.LoadQuery(matchingTerms);
      context.Load(matchingTerms);

      context.ExecuteWithProxy();
      Term term = matchingTerms.FirstOrDefault();

      if (term != null)
      {
        return term;
      }

      // Create the missing term and return
      term = termSet.CreateTerm(name, DefaultLanguage, Guid.NewGuid());
      context.Load(term);
      context.ExecuteWithProxy();

      return term;
    }

    private static string GetTermString(Term term)
    {
      // A term named "Budget" becomes "-1;#Budget|" followed by the term's Guid.
      return $"-1;#{term.Name}{TaxonomyGuidLabelDelimiter}{term.Id}";
    }

    private static string GetTermsString(IEnumerable<Term> terms)
    {
      List<string> values = terms.Select(GetTermString).ToList();
      // Two terms give "-1;#A|idA;#-1;#B|idB".
      return string.Join(";#", values);
    }

    /// <summary>
    /// Errors while loading the terms propagate to the caller; only errors while filtering are
    /// logged, and the list is then returned empty.
    /// </summary>
    public static List<string> GetTags(ClientContext context)
    {
      TaxonomySession taxSession = TaxonomySession.GetTaxonomySession(context);
      TermSet termSet = GetTermSet(context, taxSession);
      TermCollection tc = termSet.GetAllTerms();
      context.Load(tc);
      context.ExecuteWithProxy();
      var tcr = new List<string>();
      try
      {
        tcr = tc.Where(t => !ReusableTypeTags.Values.Contains(t.Name)).Select(t => t.Name).ToList();
      }
      catch (System.Exception ex)
      {
        LogHelper.Error("GetTags error", ex, true);
      }
      return tcr;
    }

    private static TermSet GetTermSet(ClientContext ctx, TaxonomySession session)
    {
      TermStore store = session.GetDefaultKeywordsTermStore();
      ctx.Load(store);
      ctx.ExecuteWithProxy();
      TermSet termSet = store.KeywordsTermSet;
      if (!string.IsNullOrEmpty(TermSetName))
      {
        // The true argument asks for the site collection group to be created when it does not
        // exist.
        TermGroup termGroup = store.GetSiteCollectionGroup(ctx.Site, true);
        ctx.Load(termGroup, t => t.TermSets);
        ctx.ExecuteWithProxy();
        termSet = termGroup.TermSets.GetByName(TermSetName);
      }
      // Loaded in both branches so the caller gets a term set ready for term queries.
      ctx.Load(termSet);
      ctx.ExecuteWithProxy();
      return termSet;
    }
  }
}
