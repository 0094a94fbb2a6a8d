/*
 * Selects which settings record is read or written: main configuration or reservations.
 */
namespace Welletec.Pilot.PostgresConnector
{
    public enum SettingsKind
    {
        Config = 1,
        Reservation = 2
    }
}
