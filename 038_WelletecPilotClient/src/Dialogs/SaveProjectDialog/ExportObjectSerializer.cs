/*
 * Writes an export Package as XML to an info.xml file in the package project's folder, reporting
 * one progress step first. The progress listener is optional and is set through SetListener before
 * Serialize is called; without one, serialization still runs.
 */
using System;
using System.IO;
using System.Threading;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    internal class ExportObjectSerializer : IExportObjectSerializer
    {
        private readonly IFileSystem _fileSystem;
        private IProgressListener _progressListener;

        public ExportObjectSerializer(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public void SetListener(IProgressListener progressListener)
        {
            _progressListener = progressListener;
        }

        public void Serialize(Package package, CancellationTokenSource cancellationTokenSource)
        {
            // Cancellation is checked only here, so once writing starts the file is completed even
            // if cancellation is requested meanwhile.
            if (cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            _progressListener?.IncrementProgress(Resources.SerializingObjects + Environment.NewLine + package.Project.LocationName);
            var path = _fileSystem.CombinePath(package.Project.ProjectFolderLocation, "info.xml");
            // The using block closes the stream even if serialization throws.
            using (Stream stream = _fileSystem.CreateFile(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Package));
                serializer.Serialize(stream, package);
            }
        }
    }
}
