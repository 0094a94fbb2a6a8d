/*
 * Holds one string constant naming the default auto-import directory.
 */
namespace Welletec.Pilot.Client.AutoImport
{
    public static class AutoImportConst
    {
        public const string DEFAULT_AUTO_IMPORT_DIRECTORY = "Pilot (auto import)";
    }
}
