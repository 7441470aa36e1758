// Stand-in for Word's object model (Microsoft.Office.Interop.Word): bookmarks and document variables.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Bookmark
    {
        internal readonly Range Anchor;
        internal Bookmark(string name, Range anchor) { Name = name; Anchor = anchor; }
        public string Name { get; }
        public Range Range => Anchor.Duplicate;
        public int Start => Anchor.Start;
        public int End => Anchor.End;
        public void Delete() => Anchor.Story.Marks.Remove(this);
    }

    /// <summary>The bookmarks of a document (by name) or of a range (by place); names starting with '_' only while ShowHidden is on.</summary>
    public class Bookmarks : WordCollection<Bookmark>
    {
        private readonly Story _s;
        private readonly Range _owner;
        internal Bookmarks(Story s, Range owner) : base(() => List(s, owner)) { _s = s; _owner = owner; }

        private static IList<Bookmark> List(Story s, Range r)
        {
            var all = s.Marks.Where(b => s.Doc.ShowHiddenBookmarks || !b.Name.StartsWith("_"));
            if (r == null) return all.OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase).ToList();
            return all.Where(b => r._start == r._end ? b.Start <= r._start && r._start <= b.End
                    : (b.Start < r._end && b.End > r._start) || (b.Start == b.End && b.Start >= r._start && b.Start < r._end))
                .OrderBy(b => b.Start).ToList();
        }

        public bool ShowHidden { get => _s.Doc.ShowHiddenBookmarks; set => _s.Doc.ShowHiddenBookmarks = value; }
        public Bookmark this[int Index] => At(Index);
        public bool Exists(string Name) => _s.Marks.Any(b => b.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));

        public Bookmark Add(string Name, ref object Range) => Add(Name, Range);
        public Bookmark Add(string Name, object Range = null)
        {
            var at = Range is Range r ? r : Range is Cell c ? c.Range : _owner ?? _s.Doc.Win.Selection.Range;
            // Any name is accepted, where Word rejects names with spaces or a leading digit; a
            // bookmark with the same name in any letter case is replaced, as in Word.
            _s.Marks.RemoveAll(b => b.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
            var bm = new Bookmark(Name, new Range(at.Story, at._start, at._end));
            at.Story.Marks.Add(bm);
            return bm;
        }
    }

    public class Variable
    {
        private readonly Variables _owner;
        internal Variable(Variables owner, string name, string value) { _owner = owner; Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; set; }
        public void Delete() => _owner.List.Remove(this);
    }

    public class Variables : WordCollection<Variable>
    {
        internal readonly List<Variable> List;
        private Variables(List<Variable> list) : base(() => list.ToList()) { List = list; }
        internal Variables() : this(new List<Variable>()) { }

        public Variable Add(string Name, ref object Value) => Add(Name, Value);
        public Variable Add(string Name, object Value = null)
        {
            var v = new Variable(this, Name, Convert.ToString(Value));
            List.Add(v);
            return v;
        }
    }
}
