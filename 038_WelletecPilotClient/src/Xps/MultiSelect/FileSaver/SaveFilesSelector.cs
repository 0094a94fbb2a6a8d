/*
 * Builds the list of files to save from a document object and gives each one a unique output name.
 * The displayed file is picked first, by the file helper or, failing that, as the first file whose
 * extension the report extension supports. Signature files follow it, named after it and suffixed
 * with the signer's name. Project body files that are neither the displayed file nor one of its
 * signatures are added under their own names. Duplicate names then get numbered postfixes in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.ProjectionsRepository;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public class SaveFilesSelector : ISaveFilesSelector
    {
        private readonly IProjectionsRepository _repository;
        private readonly IReportExtension2 _reportExtension;

        public SaveFilesSelector(IProjectionsRepository repository, IReportExtension2 reportExtension)
        {
            _repository = repository;
            _reportExtension = reportExtension;
        }

        public IReadOnlyList<SavableFile> GetFilesToSave(IDocumentObject documentObject, string displayedFileName = null, string templateName = null)
        {
            var savableFiles = new List<SavableFile>();

            // Holds every sign id from every request, including signs skipped below, so none of
            // them reappear in the body-file pass.
            var signFilesIds = new List<Guid>();
            var displayedFile = GetDisplayFile(documentObject);

            if (displayedFile != null)
            {
                var displayedSavableFile = new DocumentSavableFile(displayedFile, FileSaverUtils.GetSavableFileName(
                         documentObject,
                         displayedFile, displayedFileName == null ? null : displayedFileName, templateName));
                
                savableFiles.Add(displayedSavableFile);
                
                foreach (var signRequest in displayedFile.SignatureRequests)
                {
                    signFilesIds.AddRange(signRequest.Signs.Select(x => new Guid(x)));

                    // Only the last sign of each request is saved; a request with no signs adds
                    // nothing.
                    var sign = signRequest.Signs.LastOrDefault();
                    if (sign == null)
                        continue;

                    var file = documentObject.Files.FirstOrDefault(x => x.Id == new Guid(sign));
                    // A skipped PilotDigitalSignature file is still excluded from the body files,
                    // because its id is already in signFilesIds.
                    if (file == null || file.Name == "PilotDigitalSignature")
                        continue;

                    // The postfix comes from the main person on the request's position; when no
                    // person is found, the postfix is empty.
                    var person = _repository.GetPersonOnOrganisationUnit(signRequest.PositionId, PersonOnPositionKind.Main);
                    var signaturePostfix = GetSignatureFilePostfix(person);

                    // The name is the displayed file's full name plus the signature file's own
                    // extension, so each signature sits beside the file it signs.
                    var signatureSavableFile =
                        new SignatureSavableFile(file, signRequest.LastSignCadesType, displayedSavableFile.FullName + FileSaverUtils.GetExtension(file.Name))
                        {
                            Postfix = signaturePostfix
                        };


                    savableFiles.Add(signatureSavableFile);
                }
            }


            var documentBodyFiles = documentObject.Files.GetOnlyProjectBodyFiles();
            // When no file is displayed, displayedFile?.Id is null, so no body file is excluded on
            // that ground.
            foreach (var documentBodyFile in documentBodyFiles.Where(x => x.Id != displayedFile?.Id && !signFilesIds.Contains(x.Id)))
            {
                var savableFile = new CommonSavableFile(documentBodyFile, documentBodyFile.Name);
                savableFiles.Add(savableFile);
            }

            SolveConflictNames(savableFiles);
            return savableFiles;
        }

        private INFile GetDisplayFile(IDocumentObject documentObject)
        {
            var displayedFile = FileExtensionHelper.GetDisplayedFile(documentObject.Files);

            if (displayedFile != null)
                return displayedFile;

            // A missing report extension yields an empty list, so the fallback is skipped and null
            // is returned.
            var reportExtensions = _reportExtension?.GetSupportedFileExtensions() ?? Array.Empty<string>();

            if (reportExtensions.Any())
                return documentObject.Files.FirstOrDefault(x => reportExtensions.Contains(System.IO.Path.GetExtension(x.Name)));

            return null;
        }

        private static string GetSignatureFilePostfix(INPerson person)
        {
            if (person == null)
                return string.Empty;

            var name = person.ActualName();

            // Keeps only letters and whitespace after the underscore; for example, the name Ann
            // O'Neil-2 becomes _Ann ONeil.
            var sb = new StringBuilder(name.Length + 1);
            sb.Append('_');
            foreach (var symbol in name)
            {
                if (char.IsLetter(symbol) || char.IsWhiteSpace(symbol))
                    sb.Append(symbol);
            }

            // A length of one means only the underscore is left, so no postfix is used.
            if (sb.Length == 1)
                return string.Empty;

            return sb.ToString();
        }

        private void SolveConflictNames(IReadOnlyList<SavableFile> savableFiles)
        {
            var filesNames = new HashSet<string>();

            foreach (var file in savableFiles)
            {
                // The first file with a name keeps it. For a later duplicate of report.pdf, the
                // postfix " (1)" is tried, then " (2)", each added to the original postfix, until
                // the set accepts the name.
                if (!filesNames.Add(file.FullName))
                {
                    int i = 1;
                    var fileNamePostfix = file.Postfix;
                    do file.Postfix = fileNamePostfix + string.Format(" ({0})", i++);
                    while (!filesNames.Add(file.FullName));
                }
            }
        }
    }
}
