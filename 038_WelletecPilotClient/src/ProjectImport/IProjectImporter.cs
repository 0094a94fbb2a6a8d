/*
 * Internal importer that starts a project import from a directory, with an optional zip manager
 * defaulting to null, and receives failures as message text or exceptions.
 */
using System;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.ProjectImport
{
    interface IProjectImporter
    {
        void ImportProjectAsync(string directoryPath, IExceptionListener exceptionListener, IZipManager zipManager = null);

        void HanldeError(string errorMessage);

        void HanldeException(Exception exception);
    }
}
