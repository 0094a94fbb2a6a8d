/*
 * Read-only settings for a project export: target path, organisation name and website, logo,
 * project name, and symbol limits for file and folder names. It also covers whether source and
 * secret files are included, whether including source files is enabled, the zip, HTML, XML and
 * print document outputs, and the signature save mode.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    public interface IExportInfo
    {
        string SelectedPath { get; }
        string OrganisationName { get; }
        string OrganisationWebsite { get; }
        string SelectedLogo { get; }
        string ProjectName { get; }
        int FileMaxNumberOfSymbols { get; }
        int FolderMaxNumberOfSymbols { get; }
        bool IncludeSourceFile { get; }
        bool IncludeSecretFiles { get; }
        bool EnabledIncludeSourceFile { get; }
        bool CompressToZip { get; }
        bool GenerateHtml { get; }
        bool GenerateXml { get; }
        bool SavePrintDocuments { get; }
        SignSaveMode SignSaveMode { get; }
    }
}
