using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Compared by value so an identical repeated search can be recognised; equal requests give
    /// equal hash codes.
    /// </summary>
    public class TextSearchRequest : PropertyChangedBase
    {
        public string Text { get; }
        public bool MatchCase { get; }
        public bool MatchWholeWord { get; }
        public IPageFilter PageFilter { get; }

        public TextSearchRequest(string text, bool matchCase, bool matchWholeWord, IPageFilter pageFilter)
        {
            Text = text;
            MatchCase = matchCase;
            MatchWholeWord = matchWholeWord;
            PageFilter = pageFilter;
        }

        protected bool Equals(TextSearchRequest other)
        {
            // PageFilter uses its own Equals, so two distinct filters compare equal only if that
            // type defines value equality.
            return Text == other.Text && MatchCase == other.MatchCase && MatchWholeWord == other.MatchWholeWord &&
                   Equals(PageFilter, other.PageFilter);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a subclass instance never equals a base instance even with the
            // same fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TextSearchRequest)obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing, even in a checked build.
            unchecked
            {
                var hashCode = (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MatchCase.GetHashCode();
                hashCode = (hashCode * 397) ^ MatchWholeWord.GetHashCode();
                hashCode = (hashCode * 397) ^ (PageFilter != null ? PageFilter.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
