/*
 * The install step that fills the specification's TempFolder, the value MoveToStorageFolderAction
 * requires. It opens the extension archive from file storage by FileId and extracts it into a
 * fresh temp directory named after that FileId. Finish and Uninstall delete that directory if it
 * still exists.
 */
using System;
using System.IO;
using System.Threading;
using Welletec.Pilot.Common;
using Ionic.Zip;

namespace Welletec.Pilot.Client.Extensions
{
    class UnzipToTempDirectoryAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public UnzipToTempDirectoryAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (spec == null) throw new ArgumentNullException(nameof(spec));
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            // The path is recorded before anything is opened, so Finish can find and delete the
            // folder even if reading or extracting fails.
            _spec.TempFolder = PrepareTempDirectory(_spec);
            using (var fileStream = _context.ContextWrapper.GetFileStorage().Open(_spec.FileId))
            {
                // Only a fully downloaded file is extracted; a partial download throws.
                if (!fileStream.IsFull)
                {
                    throw new InvalidOperationException($"UncompressExtensionToTempDirectoryAction: Downloading is not completed yet.");
                }

                // Rewinds to the start so the zip reader sees the whole archive.
                fileStream.Seek(0, SeekOrigin.Begin);
                using (var zipFile = ZipFile.Read(fileStream))
                {
                    zipFile.ExtractAll(_spec.TempFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        public void Uninstall(CancellationToken ct)
        {
            Finish(ct);
        }

        public void Finish(CancellationToken ct)
        {
            if (_spec.TempFolder != null && Directory.Exists(_spec.TempFolder))
                Directory.Delete(_spec.TempFolder, true);
        }

        private string PrepareTempDirectory(ExtensionSpecification spec)
        {
            var tempDirFullName = Path.Combine(SpecialDirectoryProvider.GetTempPath(), spec.FileId.ToString());
            // Leftovers from an earlier attempt for the same FileId are cleared so they cannot mix
            // with the new extraction.
            if (Directory.Exists(tempDirFullName))
            {
                Directory.Delete(tempDirFullName, true);
            }

            Directory.CreateDirectory(tempDirFullName);
            return tempDirFullName;
        }
    }
}
