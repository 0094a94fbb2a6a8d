/*
 * Exposes the current sort state and a command that takes a sort state as its parameter.
 */
using Welletec.Pilot.Common;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore
{
    public interface ISortableItemViewModel
    {
        DelegateCommand<SortStateS> SortCommand { get; }
        SortStateS SortState { get; }
    }
}
