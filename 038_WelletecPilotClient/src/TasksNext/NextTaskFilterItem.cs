/*
 * Represents a named task filter whose search expression is turned into a SearchRequest on demand
 * through a NextTaskSearchExpressionContext built from the given context and dialog service. Items
 * compare equal by Kind and Caption.
 */
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext
{
    public class NextTaskFilterItem : PropertyChangedBase, INextTaskFilterItem
    {
        private readonly NextTaskSearchExpressionContext _searchExpressionContext;
        private string _caption = string.Empty;

        public NextTaskFilterItem(FilterItemKind kind, string caption, ISearchExpression searchExpression,
            IContextWrapper context, IDialogService dialogService)
        {
            Caption = caption;
            Kind = kind;
            SearchExpression = searchExpression;
            _searchExpressionContext = new NextTaskSearchExpressionContext(context, dialogService);
        }

        /// <summary>
        /// Built anew on each read from the current SearchExpression. The flag passed is true for
        /// any Kind other than the enum's default value.
        /// </summary>
        public SearchRequest SearchRequest => _searchExpressionContext.GetSearchRequest(SearchExpression, Kind != default(FilterItemKind));
       
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                NotifyOfPropertyChange(nameof(Caption));
            }
        }

        public FilterItemKind Kind { get; }

        public ISearchExpression SearchExpression { get; set; }

        /// <summary>
        /// Caption is mutable and part of the hash, so changing it while the item is in a hashed
        /// collection makes the item unfindable there.
        /// </summary>
        public override int GetHashCode()
        {
            return Caption.GetHashCode() ^ Kind.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var filterItem = obj as INextTaskFilterItem;

            // Any INextTaskFilterItem with the same Kind and Caption counts as equal, whatever its
            // search expression.
            return filterItem != null && filterItem.Kind == Kind && filterItem.Caption == _caption;
        }

        public override string ToString()
        {
            return _caption;
        }
    }
}
