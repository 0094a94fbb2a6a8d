using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    /// <summary>
    /// One number value of an attribute: a single value (To null) or a range, with the context of
    /// its token (its occur) and the query its term goes to.
    /// </summary>
    internal class NumAttributeRange
    {
        public NumAttributeRange(string attrName, bool isFloat, double from, double? to, ITokenContext context, IQueryBuilder queryBuilder)
        {
            AttrName = attrName;
            IsFloat = isFloat;
            From = from;
            To = to;
            Context = context;
            QueryBuilder = queryBuilder;
        }

        public string AttrName { get; }

        public bool IsFloat { get; }

        public double From { get; }

        public double? To { get; }

        public ITokenContext Context { get; }

        public IQueryBuilder QueryBuilder { get; }
    }
}
