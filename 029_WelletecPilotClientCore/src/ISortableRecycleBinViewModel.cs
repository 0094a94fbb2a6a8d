/*
 * Exposes a recycle-bin view model's SortStateS-typed sort command and its current sort state.
 */
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ClientCore
{
    public interface ISortableRecycleBinViewModel
    {
        DelegateCommand<SortStateS> SortCommand { get; }
        SortStateS SortState { get; }
    }
}
