/*
 * Installs an extension by unpacking its archive, read from the client's file storage by file id,
 * into a folder named after that id under the plugins folder. Any earlier folder for the same id
 * is removed first, so each install starts from an empty folder. The resulting path is written
 * back to the specification only after extraction has completed without throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions.Actions
{
    internal class UnzipToStorageFolderAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public UnzipToStorageFolderAction(IPipelineContext context, ExtensionSpecification spec)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _spec = spec ?? throw new ArgumentNullException(nameof(spec));
        }

        public void Install(CancellationToken ct)
        {
            var destinationFolder = InstallerConfiguration.GetPluginsFolder(_context.ContextWrapper);

            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            var extensionFileId = _spec.FileId;
            destinationFolder = Path.Combine(destinationFolder, extensionFileId.ToString());
            if (Directory.Exists(destinationFolder))
            {
                // ExtractToDirectory fails on files that already exist, so content from a previous
                // install has to be removed first.
                Directory.Delete(destinationFolder, true);
            }
            using (var zipFile = _context.ContextWrapper.GetFileStorage().Open(extensionFileId))
            {
                // Stops here rather than extracting an archive that is only partly downloaded.
                if (!zipFile.IsFull)
                    throw new InvalidOperationException("UncompressExtensionToTempDirectoryAction: Downloading is not completed yet.");

                // Moves the stream back to its start before the archive reads it.
                zipFile.Seek(0, SeekOrigin.Begin);

                // Entry names are decoded with the encoding for code page 866. Passing false for
                // leaveOpen lets the archive dispose the storage stream as well.
                using (var zip = new ZipArchive(zipFile, ZipArchiveMode.Read, false, Encoding.GetEncoding(866)))
                {
                    zip.ExtractToDirectory(destinationFolder);
                }
            }

            _spec.InstalledFolder = destinationFolder;
        }

        public void Uninstall(CancellationToken ct)
        {
            Finish(ct);
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
