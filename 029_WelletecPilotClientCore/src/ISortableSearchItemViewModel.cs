/*
 * Contract for a search item exposing a Prism sort command and its current SortStateS.
 */
using Welletec.Pilot.Common;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore
{
    public interface ISortableSearchItemViewModel
    {
        DelegateCommand<SortStateS> SortCommand { get; }

        SortStateS SortState { get; }
    }
}
