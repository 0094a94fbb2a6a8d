/*
 * Exposes reservations as an ObservableCollection, so consumers can subscribe to additions and
 * removals.
 */
using System.Collections.ObjectModel;

namespace Welletec.Pilot.MyAdmin.ServerSettings.Reservations
{
    internal interface IReservationListProvider
    {
        ObservableCollection<ReservationSettingsItem> Reservations { get; }
    }
}
