/*
 * Contract for reading and replacing the stored UpdateServerParams settings.
 */
namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public interface IUpdateServerSettingsStore
    {
        UpdateServerParams UpdateServerSettings { get; set; }
    }
}
