using System;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// What a file saver writes besides the document itself. Each With method sets one option and
    /// returns the same instance, so calls chain.
    /// </summary>
    [Serializable]
    public class FileSaverOptions
    {
        public bool Overwrite { get; private set; }
        public bool SaveSourceFiles { get; private set; }
        public bool SavePrintVersion { get; private set; }
        /// <summary>
        /// Caption and search string of the annotation filter whose annotations are saved; both null when
        /// no filter is chosen.
        /// </summary>
        public (string Caption, string SearchString) SaveAnnotationsFromFilter { get; private set; }
        public GraphicLayerOption GraphicLayerOption { get; private set; }
        /// <summary>
        /// Whether and how the document's signatures are written beside it.
        /// </summary>
        public SignSaveMode SignSaveMode { get; private set; }

        public FileSaverOptions WithOverwrite(bool overwrite)
        {
            Overwrite = overwrite;
            return this;
        }

        public FileSaverOptions WithSaveSourceFiles(bool saveSourceFiles)
        {
            SaveSourceFiles = saveSourceFiles;
            return this;
        }

        public FileSaverOptions WithSavePrintVersion(bool savePrintVersion)
        {
            SavePrintVersion = savePrintVersion;
            return this;
        }

        public FileSaverOptions WithSaveAnnotationsFromFilter(string caption, string searchString)
        {
            SaveAnnotationsFromFilter = (caption, searchString);
            return this;
        }

        public FileSaverOptions WithGraphicLayerOption(GraphicLayerOption graphicLayerOption)
        {
            GraphicLayerOption = graphicLayerOption;
            return this;
        }

        public FileSaverOptions WithSignSaveMode(SignSaveMode signSaveMode)
        {
            SignSaveMode = signSaveMode;
            return this;
        }
    }
}
