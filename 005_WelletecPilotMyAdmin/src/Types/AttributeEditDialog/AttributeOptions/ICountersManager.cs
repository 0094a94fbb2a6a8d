/*
 * Gives read-only access to an observable CounterDesciptionViewModel collection, an
 * IDatabaseContext and an IDialogService; none of the three has a setter.
 */
using System.Collections.ObjectModel;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions
{
    internal interface ICountersManager
    {
        ObservableCollection<CounterDesciptionViewModel> Counters { get; }

        IDatabaseContext DatabaseContext { get; }

        IDialogService DialogService { get; }
    }
}
