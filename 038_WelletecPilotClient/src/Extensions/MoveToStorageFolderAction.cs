/*
 * An install step that moves an extension already extracted to its temp folder into the plugins
 * folder, under a subfolder named after the extension's FileId, and records that path on the
 * specification. It depends on TempFolder having been filled beforehand. Any existing folder for
 * the same FileId is deleted first, so a reinstall replaces it completely. Uninstall and Finish
 * take no action in this step.
 */
using System;
using System.IO;
using System.Threading;
using Welletec.Pilot.PluginLoader.ClientHost;

namespace Welletec.Pilot.Client.Extensions
{
    class MoveToStorageFolderAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public MoveToStorageFolderAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (spec == null) throw new ArgumentNullException(nameof(spec));
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            // TempFolder must be set by an earlier step; a null or empty value stops the install.
            if (string.IsNullOrEmpty(_spec.TempFolder))
                throw new PluginLoadException("Extension temp folder doesn't exist");

            var storageFolder = InstallerConfiguration.GetPluginsFolder(_context.ContextWrapper);
            if (!Directory.Exists(storageFolder))
            {
                Directory.CreateDirectory(storageFolder);
            }
            
            var pluginFolder = Path.Combine(storageFolder, _spec.FileId.ToString());
            // The old folder is removed first because Directory.Move fails when the destination
            // already exists, and it also keeps stale files from a previous install out of the
            // result.
            if (Directory.Exists(pluginFolder))
            {
                Directory.Delete(pluginFolder, true);
            }

            MoveDirectory(_spec.TempFolder, pluginFolder);
            _spec.InstalledFolder = pluginFolder;
        }

        private void MoveDirectory(string source, string destination)
        {
            var sourceDrive = Path.GetPathRoot(source);
            var destDrive = Path.GetPathRoot(destination);

            // Directory.Move cannot cross volumes, so differing roots such as C:\ and D:\ fall
            // back to moving each file and then deleting the source.
            if (sourceDrive == destDrive)
            {
                Directory.Move(source, destination);
            }
            else
            {
                MoveDirectoryRecursive(source, destination);
            }
        }

        internal static void MoveDirectoryRecursive(string source, string destination)
        {
            // A missing source is ignored without an error.
            if (!Directory.Exists(source)) return;

            Directory.CreateDirectory(destination);

            // Перемещаем файлы
            foreach (string file in Directory.GetFiles(source))
            {
                string destFile = Path.GetFileName(file);
                if (string.IsNullOrEmpty(destFile)) continue;
                destFile = Path.Combine(destination, destFile);
                // A file with the same name at the destination is deleted first, because File.Move
                // will not overwrite it here.
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                File.Move(file, destFile);
            }

            // Рекурсивное перемещение подкаталогов
            foreach (string subDir in Directory.GetDirectories(source))
            {
                var subName = Path.GetFileName(subDir);
                // Each subfolder is moved by recursion into a folder of the same name under the
                // destination.
                if (string.IsNullOrEmpty(subName)) continue;
                MoveDirectoryRecursive(subDir, Path.Combine(destination, subName));
            }

            // удаляем исходный каталог
            Directory.Delete(source, true);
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
