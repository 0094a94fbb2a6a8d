/*
 * Saves and reads the whole reservation list at once, using the update-script config DReservation
 * type.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.Server.Core
{
    public interface IReservationSettingsDb
    {
        void Save(List<DReservation> reservations);
        List<DReservation> Read();
    }
}
