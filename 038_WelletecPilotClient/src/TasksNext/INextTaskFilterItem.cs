/*
 * A task filter entry: an editable caption and search expression, a read-only SearchRequest, and
 * its FilterItemKind.
 */
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface INextTaskFilterItem
    {
        string Caption { get; set; }
        SearchRequest SearchRequest { get; }
        Theme.Controls.SearchBox.Grammar.ISearchExpression SearchExpression { get; set; }
        FilterItemKind Kind { get; }
    }
}
