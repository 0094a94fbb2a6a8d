/*
 * Flags that choose which kinds of data are exported and whether states are converted;
 * EcmFilesExporter passes IsExportAccessLevels on when exporting access levels.
 */
namespace Welletec.Pilot.Converter
{
    internal class ExportSettings
    {
        public bool IsExportObjects { get; set; }

        public bool IsExportObjectVersions { get; set; }

        public bool IsExportAccessLevels { get; set; }

        public bool IsExportFiles { get; set; }

        public bool IsExportFileVersions { get; set; }

        public bool IsExportTasks { get; set; }

        public bool IsExportAnnotations { get; set; }

        public bool IsConvertStates { get; set; }
    }
}
