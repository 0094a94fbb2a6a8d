/*
 * Saves documents to disk in one of two ways: selected documents rendered as images, with quality,
 * image type and original-image options, or chosen files of one document with saver options, which
 * returns the saved paths. It also raises error and progress events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client
{
    public interface IFileSaveProvider
    {
        event EventHandler<FileNameArgs> ShowErrorDialogEvent;
        /// <summary>
        /// Matches the signature of IStatusBar.OnSaveAsImageProgressChanged, so that handler can
        /// subscribe directly.
        /// </summary>
        event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged;
        Task SaveAsImageToDiskAsync(IReadOnlyList<IDocumentObject> selectedObjects, string destinationFolder, string quality, string imageType, bool extractOriginalImages);
        Task<IReadOnlyList<string>> SaveFilesAsync(IDocumentObject selectedObject, IEnumerable<SavableFile> saveableFiles, string destinationFolder, FileSaverOptions options);
    }
}
