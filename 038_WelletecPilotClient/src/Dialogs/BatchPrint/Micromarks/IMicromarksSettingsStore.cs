/*
 * Internal store that saves and loads micromark settings.
 */
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    internal interface IMicromarksSettingsStore
    {
        void Save(MicromarkSettings settings);
        MicromarkSettings Load();
    }
}
