/*
 * Shared base for the next-task filter items: it stores caption, kind and search expression,
 * builds the search-expression context that subclasses use to turn that expression into a
 * SearchString, and treats two items as equal when their kind and caption match.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext
{
    public abstract class NextTaskFilterItemBase
        : PropertyChangedBase, INextTaskFilterItem
    {
        protected readonly IContextWrapper _context;
        protected Search.NextTaskSearchExpressionContext _searchExpressionContext;

        public abstract string SearchString { get; }

        protected string _caption = string.Empty;

        public NextTaskFilterItemBase(
            string caption,
            FilterItemKind kind,
            ISearchExpression searchExpression,
            IContextWrapper context,
            IDialogService dialogSerive)
        {
            _context = context;
            Caption = caption;
            Kind = kind;
            SearchExpression = searchExpression;
            // Each item gets its own context, built from the context wrapper and dialog service
            // passed in.
            _searchExpressionContext = new Search.NextTaskSearchExpressionContext(context, dialogSerive);
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                NotifyOfPropertyChange("Caption");
            }
        }

        public FilterItemKind Kind { get; }

        public ISearchExpression SearchExpression { get; set; }

        public override string ToString()
        {
            return _caption;
        }

        /// <summary>
        /// The hash uses only Kind, so items that Equals matches always share a hash, and all items
        /// of one kind share it too.
        /// </summary>
        public override int GetHashCode()
        {
            return Kind.GetHashCode();
        }

        /// <summary>
        /// Matches any INextTaskFilterItem, not only subclasses of this type, when both kind and
        /// caption are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is INextTaskFilterItem item &&
                   item.Kind == Kind &&
                   item.Caption == _caption;
        }
    }
}
