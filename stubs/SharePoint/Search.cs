// Stands in for SharePoint's search client (Microsoft.SharePoint.Client.Search.Query): a keyword
// query in KQL run by the next ExecuteQuery over the files of the in-memory site. The KQL read here:
// groups in parentheses, AND, OR and juxtaposition, property restrictions prop:value and
// prop=value (value quoted or not, a trailing * matches a prefix) on tags, Path, FileExtension,
// Created (yyyy-MM-dd, the whole day), Title, Author and Filename, and free words matched against
// the words of the title, file name, author and tags. Rows come newest first.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client.Search.Query
{
    public class KeywordQuery
    {
        public KeywordQuery(ClientRuntimeContext context) { }

        public string QueryText { get; set; }
        public bool TrimDuplicates { get; set; } = true;
    }

    public class SearchExecutor
    {
        private readonly ClientRuntimeContext _context;

        public SearchExecutor(ClientRuntimeContext context) { _context = context; }

        public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
        {
            var result = new ClientResult<ResultTableCollection>();
            _context.Batch.Add(() =>
            {
                var site = _context.Server;
                var tokens = Tokens(query.QueryText ?? string.Empty);
                int at = 0;
                var filter = Or(tokens, ref at, site);
                // Rows are ordered by last change, newest first, and Rank below only counts down
                // from that order, while SharePoint orders the rows by relevance.
                var found = site.AllFiles().Where(filter).OrderByDescending(f => f.Modified).ToList();
                // Only files with byte-identical content count as duplicates in this stub, while
                // SharePoint search also trims documents that are near-duplicates.
                var rows = query.TrimDuplicates ? found.GroupBy(f => Convert.ToBase64String(f.Content)).Select(g => g.First()).ToList() : found;
                var table = new ResultTable
                {
                    TotalRowsIncludingDuplicates = found.Count,
                    ResultRows = rows.Select((f, i) => (IDictionary<string, object>)new Dictionary<string, object>
                    {
                        { "Title", Title(f) },
                        { "Path", PathOf(site, f) },
                        { "Author", f.Author },
                        { "Size", (long)f.Content.Length },
                        { "Rank", (double)(rows.Count - i) },
                        { "LastModifiedTime", f.Modified },
                    }).ToList()
                };
                result.Value = new ResultTableCollection { table };
            });
            return result;
        }

        private static string Title(SiteFile f) => f.Fields.TryGetValue("Title", out var t) && t != null ? t.ToString() : System.IO.Path.GetFileNameWithoutExtension(f.Name);

        private static string PathOf(SharePointSite site, SiteFile f) => new Uri(site.Url).GetLeftPart(UriPartial.Authority) + f.ServerRelativeUrl;

        private static List<string> Tokens(string text)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i])) { i++; continue; }
                if (text[i] == '(' || text[i] == ')') { tokens.Add(text[i++].ToString()); continue; }
                int start = i;
                bool quoted = false;
                while (i < text.Length && (quoted || !(char.IsWhiteSpace(text[i]) || text[i] == '(' || text[i] == ')')))
                {
                    if (text[i] == '"') quoted = !quoted;
                    i++;
                }
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }

        private static Func<SiteFile, bool> Or(List<string> t, ref int at, SharePointSite site)
        {
            var any = new List<Func<SiteFile, bool>> { And(t, ref at, site) };
            while (at < t.Count && t[at] == "OR")
            {
                at++;
                any.Add(And(t, ref at, site));
            }
            return f => any.Any(p => p(f));
        }

        private static Func<SiteFile, bool> And(List<string> t, ref int at, SharePointSite site)
        {
            var all = new List<Func<SiteFile, bool>>();
            while (at < t.Count && t[at] != ")" && t[at] != "OR")
            {
                if (t[at] == "AND") { at++; continue; }
                if (t[at] == "(")
                {
                    at++;
                    all.Add(Or(t, ref at, site));
                    at++;
                }
                else
                    all.Add(Restriction(t[at++], site));
            }
            return f => all.All(p => p(f));
        }

        private static Func<SiteFile, bool> Restriction(string token, SharePointSite site)
        {
            int quote = token.IndexOf('"');
            int op = token.IndexOfAny(new[] { ':', '=' });
            if (op > 0 && (quote < 0 || op < quote))
            {
                var prop = token.Substring(0, op).ToLowerInvariant();
                var value = token.Substring(op + 1).Trim('"');
                return f => Values(site, f, prop).Any(v => Matches(v, value));
            }
            var word = token.Trim('"');
            return f => new[] { "title", "filename", "author", "tags" }.SelectMany(p => Values(site, f, p)).Any(v => Matches(v, word));
        }

        private static IEnumerable<string> Values(SharePointSite site, SiteFile f, string prop)
        {
            switch (prop)
            {
                case "tags": return f.Tags;
                case "path": return new[] { PathOf(site, f) };
                case "fileextension": return new[] { System.IO.Path.GetExtension(f.Name).TrimStart('.') };
                case "created": return new[] { f.Created.ToString("yyyy-MM-dd") };
                case "title": return new[] { Title(f) };
                case "author": return new[] { f.Author ?? string.Empty };
                case "filename": return new[] { f.Name };
                default: return Enumerable.Empty<string>();
            }
        }

        /// <summary>The value as a whole or one of its words is the wanted one; a trailing * makes it a prefix.</summary>
        private static bool Matches(string value, string wanted)
        {
            bool prefix = wanted.EndsWith("*");
            wanted = wanted.TrimEnd('*');
            var words = value.Split(" _-.,;/\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            return new[] { value }.Concat(words).Any(w => prefix
                ? w.StartsWith(wanted, StringComparison.OrdinalIgnoreCase)
                : string.Equals(w, wanted, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ResultTableCollection : List<ResultTable>
    {
    }

    public class ResultTable
    {
        public int TotalRowsIncludingDuplicates { get; internal set; }
        public IEnumerable<IDictionary<string, object>> ResultRows { get; internal set; }
    }
}
