/*
 * Saves the files of several documents into one folder and reports what was written.
 * SaveToDiskAsync walks the documents in order. For each document it asks SaveFilesSelector for
 * the savable files, and ProcessSignatureFilesAsync then strips or combines signature files
 * according to the sign save mode. The remaining files are written through the client file saver.
 * Signature files may be merged into one .sig file, or built together with the document into an
 * attached .sig file, in which case that document is not written separately. Any failure goes to
 * the exception listener and yields an empty result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.XpsRender.Tools;
using IProgressListener = Welletec.Pilot.Client.Dialogs.IProgressListener;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public class DocumentFileSaveProvider :IDocumentFileSaveProvider
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly IContextWrapper _context;
        private readonly IClientFileSaver _clientFileSaver;
        private readonly IReportExtension2 _reportExtension;

        public DocumentFileSaveProvider(IExceptionListener exceptionListener, IContextWrapper context, IClientFileSaver clientFileSaver, IReportExtension2 reportExtension)
        {
            _exceptionListener = exceptionListener;
            _context = context;
            _clientFileSaver = clientFileSaver;
            _reportExtension = reportExtension;
        }

        /// <summary>
        /// Returns one entry per written file plus at most one signature entry per document, and
        /// advances the progress listener once per document. A non-empty displayedFileName is
        /// passed to the selector, and file-name templates from settings are then not used.
        /// </summary>
        public async Task<IList<SaveFileResultBase>> SaveToDiskAsync(IReadOnlyList<IDocumentObject> documents,
            string destinationFolder, FileSaverOptions options, IProgressListener progressListener = null, string displayedFileName = null)
        {
            try
            {
                // In the attached mode the options are rebuilt with the print version switched
                // off, before any document is processed.
                if (options.SignSaveMode == SignSaveMode.WithAttachedGostSign)
                {
                    options = WithoutPrintVersionAndAnnotations(options);
                }

                var result = new List<SaveFileResultBase>();

                // FileNameTemplates.Empty formats nothing, so templateName stays null for every
                // document when a displayed name was supplied.
                var fileNameTemplates = string.IsNullOrEmpty(displayedFileName)
                    ? FileNameTemplates.Create(_context)
                    : FileNameTemplates.Empty;

                foreach (var document in documents)
                {
                    var repository = _context.GetRepository();

                    var selector = new SaveFilesSelector(repository, _reportExtension);

                    var templateName = await fileNameTemplates.FormatAsync(document);

                    var filesToSave = selector.GetFilesToSave(document, displayedFileName, templateName).ToList();

                    // This call may remove entries from filesToSave, so it must run before the
                    // write loop below. A non-null result describes the merged or attached .sig
                    // file it wrote.
                    var signatureResult = await ProcessSignatureFilesAsync(_context, filesToSave, options.SignSaveMode,
                        options.Overwrite, destinationFolder);

                    if (signatureResult != null)
                    {
                        result.Add(signatureResult);
                    }

                    // Only the attached mode yields a file here. That file is the document
                    // embedded in the .sig, and the loop skips it by reference so it is not
                    // written a second time. For the other modes this is null and nothing is
                    // skipped.
                    var attachedDocument = (signatureResult as AttachedSignatureSaveFileResult)?.File;

                    foreach (var file in filesToSave)
                    {
                        if (!ReferenceEquals(file.File, attachedDocument))
                        {
                            using (var stream = await _context.GetFileLoadOperationFactory().LoadFileAsync(file.File))
                            {
                                var savedPaths = await _clientFileSaver.SaveFileAsync(document, file, stream,
                                    destinationFolder, options);
                                // Only the first returned path is recorded, and a null or empty
                                // list records nothing for this file.
                                if (savedPaths != null && savedPaths.Any())
                                {
                                    result.Add(new SaveFileResult {File = file.File, SavedFileName = savedPaths.First()});
                                }
                            }
                        }
                    }

                    progressListener?.IncrementProgress();
                }

                return result;
            }
            catch (Exception e)
            {
                // This catches everything, including cancellation rethrown by the signature step.
                // Results collected before the failure are discarded and an empty array is
                // returned.
                _exceptionListener.HandleError(e);
            }

            return new SaveFileResultBase[0];
        }

        /// <summary>
        /// Applies the sign save mode to filesToSave in place and returns the result for any .sig
        /// file written, or null when none was. Example: with MergeIntoSingleFile and the files
        /// doc.pdf, a.sig (known CadesType) and b.sig (Unknown), a.sig is removed and merged, while
        /// doc.pdf and b.sig are left to be written normally.
        /// </summary>
        private static async Task<SaveFileResultBase> ProcessSignatureFilesAsync(IContextWrapper context,
            List<SavableFile> filesToSave, SignSaveMode signSaveMode, bool overwrite, string destinationFolder)
        {
            switch (signSaveMode)
            {
                case SignSaveMode.DoNotSave:
                    filesToSave.RemoveAll(x => x is SignatureSavableFile);
                    break;
                case SignSaveMode.SaveAsSeparateFiles:
                    break;
                case SignSaveMode.MergeIntoSingleFile:
                    // Only signatures whose CadesType is neither Unknown nor NotCades take part.
                    // The others stay in the list and are saved as ordinary files.
                    var signatures = filesToSave.OfType<SignatureSavableFile>()
                        .Where(x => x.CadesType != CadesType.Unknown && x.CadesType != CadesType.NotCades)
                        .ToList();
                    // With no qualifying signature nothing is merged, and null is returned.
                    if (!signatures.Any())
                        break;

                    filesToSave.RemoveAll(signatures);
                    // The .sig name comes from the first document file. First throws when the list
                    // holds no DocumentSavableFile, and that exception ends the whole save through
                    // the caller's catch.
                    var fileName = filesToSave.First(x => x is DocumentSavableFile).FullName;
                    return await SaveMergedSignatureAsync(fileName, signatures, destinationFolder, context, overwrite);
                case SignSaveMode.WithAttachedGostSign:
                    var first = filesToSave.OfType<DocumentSavableFile>().FirstOrDefault();
                    var attachedSignatures = filesToSave.OfType<SignatureSavableFile>()
                        .Where(x => x.CadesType != CadesType.Unknown && x.CadesType != CadesType.NotCades)
                        .ToList();
                    // Attaching needs a document file with an XPS- or PDF-like name and at least
                    // one qualifying signature. Otherwise this mode behaves like
                    // SaveAsSeparateFiles.
                    if (first != null && attachedSignatures.Any() && first.FullName.IsXpsOrPdfAlike())
                    {
                        try
                        {
                            var result = await SaveAttachedSignatureAsync(first, attachedSignatures, destinationFolder,
                                context, overwrite);

                            // Signatures are removed only after the .sig was written, so a failure
                            // leaves them in the list to be saved separately.
                            filesToSave.RemoveAll(attachedSignatures);
                            return result;
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so that it stops the save instead of
                            // falling back.
                            throw;
                        }
                        catch
                        {
                            // Any other failure falls back to saving the document and its
                            // signatures as separate files.
                            break;
                        }
                    }
                    break;
                default:
                    // Unknown enum values raise NotSupportedException, which the caller's catch
                    // reports.
                    throw new System.NotSupportedException(signSaveMode.ToString());
            }
            return null;
        }

        /// <summary>
        /// Copies the overwrite, source-file, graphic-layer and sign-mode settings into new options
        /// with the print version forced off. Any setting not copied here takes its
        /// FileSaverOptions default.
        /// </summary>
        private static FileSaverOptions WithoutPrintVersionAndAnnotations(FileSaverOptions options)
        {
            return new FileSaverOptions()
                .WithOverwrite(options.Overwrite)
                .WithSaveSourceFiles(options.SaveSourceFiles)
                .WithSavePrintVersion(false)
                .WithGraphicLayerOption(options.GraphicLayerOption)
                .WithSignSaveMode(options.SignSaveMode);
        }

        /// <summary>
        /// Loads the document and every signature fully into memory and records each signature's
        /// short id. It then writes AttachedSignature.Build of them to a .sig path derived from the
        /// document's FullName. The result's File is the document file, which tells SaveToDiskAsync
        /// to skip writing it.
        /// </summary>
        private static async Task<AttachedSignatureSaveFileResult> SaveAttachedSignatureAsync(
            DocumentSavableFile documentFile, List<SignatureSavableFile> signatureFiles, string destinationFolder,
            IContextWrapper context, bool overwrite)
        {
            var loader = context.GetFileLoadOperationFactory();
            byte[] content;
            using (var stream = await loader.LoadFileAsync(documentFile.File))
            {
                content = ReadAllBytes(stream);
            }

            var signatures = new List<byte[]>();
            var relatedFiles = new List<RelatedSignatureFile>();
            foreach (var signatureFile in signatureFiles)
            {
                using (var stream = await loader.LoadFileAsync(signatureFile.File))
                {
                    var signatureContent = ReadAllBytes(stream);
                    signatures.Add(signatureContent);
                    relatedFiles.Add(new RelatedSignatureFile
                    {
                        File = signatureFile.File,
                        ShortId = AttachedSignature.GetShortId(signatureContent)
                    });
                }
            }

            // PrepareFilePathToSave gets the .sig extension and the overwrite flag, and the bytes
            // are then written synchronously.
            var fileName = IoUtils.PrepareFilePathToSave(".sig", destinationFolder, documentFile.FullName, overwrite);

            File.WriteAllBytes(fileName, AttachedSignature.Build(content, signatures));

            return new AttachedSignatureSaveFileResult
            {
                File = documentFile.File,
                SavedFileName = fileName,
                RelatedFiles = relatedFiles,
            };
        }

        /// <summary>
        /// Buffers the whole stream in memory. The source stream stays open for the caller's using
        /// block to dispose.
        /// </summary>
        private static byte[] ReadAllBytes(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Feeds each signature stream into one SignatureCombiner, collecting the short id it
        /// reports for each file, and writes the merged bytes to a .sig path built from the
        /// document's name. The path is prepared before any signature is loaded. The result carries
        /// no File, so the caller skips no document.
        /// </summary>
        private static async Task<MergedSignatureSaveFileResult> SaveMergedSignatureAsync(string fileName,
            List<SignatureSavableFile> signatureFiles, string destinationFolder, IContextWrapper context,
            bool overwrite)
        {
            var path = IoUtils.PrepareFilePathToSave(".sig", destinationFolder, fileName, overwrite);
            var combiner = new SignatureCombiner();
            var relatedFiles = new List<RelatedSignatureFile>();

            foreach (var file in signatureFiles)
            {
                using (var stream = await context.GetFileLoadOperationFactory().LoadFileAsync(file.File))
                {
                    combiner.AddSignature(stream, out var fileShortId);
                    relatedFiles.Add(new RelatedSignatureFile {File = file.File, ShortId = fileShortId});
                }
            }

            File.WriteAllBytes(path, combiner.GetMergedResult());

            return new MergedSignatureSaveFileResult {SavedFileName = path, RelatedFiles = relatedFiles};
        }
    }
}
