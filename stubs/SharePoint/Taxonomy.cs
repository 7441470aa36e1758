// Stands in for SharePoint's managed metadata client (Microsoft.SharePoint.Client.Taxonomy): the
// session, the term store with its keywords term set and site collection group, terms found by
// label or listed, terms made, and the enterprise keywords field that tags a list item. It acts on
// the term store of the in-memory site (SharePointSite.TermStore).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        internal TaxonomySession(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context) =>
            new TaxonomySession(context, () => context.Server?.TermStore);

        public TermStore GetDefaultKeywordsTermStore() => new TermStore(Context, Path);
    }

    public class TermStore : ClientObject
    {
        private TermSet _keywords;

        internal TermStore(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public TermSet KeywordsTermSet => _keywords ?? (_keywords = new TermSet(Context, () => (Path() as SiteTermStore)?.KeywordsTermSet));

        public TermGroup GetSiteCollectionGroup(Site site, bool createIfMissing) => new TermGroup(Context, () =>
        {
            var store = Path() as SiteTermStore;
            if (store != null && store.SiteCollectionGroup == null && createIfMissing)
                store.SiteCollectionGroup = new SiteTermGroup();
            return store?.SiteCollectionGroup;
        });
    }

    public class TermGroup : ClientObject
    {
        private TermSetCollection _termSets;

        internal TermGroup(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public TermSetCollection TermSets => _termSets ?? (_termSets = new TermSetCollection(Context, () => (Path() as SiteTermGroup)?.TermSets));
    }

    public class TermSetCollection : ClientObjectCollection<TermSet>
    {
        internal TermSetCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public TermSet GetByName(string name) => new TermSet(Context, () => (Path() as List<SiteTermSet>)?.FirstOrDefault(s => s.Name == name));
    }

    public class TermSet : ClientObject
    {
        internal TermSet(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        private IEnumerable<SiteTerm> Terms => (Path() as SiteTermSet)?.Terms;

        /// <summary>The terms whose label in the given language is the given label, in any case.</summary>
        public TermCollection GetTerms(LabelMatchInformation labelMatchInformation) => new TermCollection(Context, () => Terms?.Where(t =>
            t.Lcid == labelMatchInformation.Lcid && string.Equals(t.Name, labelMatchInformation.TermLabel, StringComparison.OrdinalIgnoreCase)
            && (t.IsAvailableForTagging || !labelMatchInformation.TrimUnavailable)).ToList());

        public TermCollection GetAllTerms() => new TermCollection(Context, () => Terms?.ToList());

        public Term CreateTerm(string name, int lcid, Guid newTermId)
        {
            SiteTerm created = null;
            Queue(() =>
            {
                var set = Resolve<SiteTermSet>();
                if (set.Terms.Any(t => t.Lcid == lcid && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException("There is already a term with the same default label and parent term.");
                created = set.AddTerm(name, lcid, newTermId);
            });
            return new Term(Context, () => created);
        }
    }

    public class TermCollection : ClientObjectCollection<Term>
    {
        internal TermCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }
    }

    public class Term : ClientObject
    {
        internal Term(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public Guid Id => Get<SiteTerm>().Id;
        public string Name => Get<SiteTerm>().Name;
    }

    public class LabelMatchInformation
    {
        public LabelMatchInformation(ClientRuntimeContext context) { }

        public int Lcid { get; set; }
        public string TermLabel { get; set; }
        public bool TrimUnavailable { get; set; }
    }

    public class TaxonomyField : Field
    {
        internal TaxonomyField(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        /// <summary>Sets the item's value of this field; the item's Update keeps it.</summary>
        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection value) =>
            Queue(() => item.Changes[Resolve<SiteField>().InternalName] = value);
    }

    public class TaxonomyFieldValue
    {
        /// <summary>
        /// Only the label is kept here, and it can't be set from outside; the client library's
        /// TaxonomyFieldValue also has TermGuid and WssId, and all three can be set.
        /// </summary>
        public string Label { get; internal set; }
    }

    /// <summary>Keywords as the field stores them: "WssId;#Label|TermGuid" pairs joined by ";#".</summary>
    public class TaxonomyFieldValueCollection : IEnumerable<TaxonomyFieldValue>
    {
        private readonly List<TaxonomyFieldValue> _values = new List<TaxonomyFieldValue>();

        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field field)
        {
            var parts = (fieldValue ?? string.Empty).Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 1; i < parts.Length; i += 2)
                _values.Add(new TaxonomyFieldValue { Label = parts[i].Substring(0, parts[i].LastIndexOf('|')) });
        }

        public IEnumerator<TaxonomyFieldValue> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
