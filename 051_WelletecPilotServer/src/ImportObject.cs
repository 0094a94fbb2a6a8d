/*
 * Serves one import session. An administrator authorizes, then can list databases and manage
 * server folders, start an import of one database, feed people, types, objects, files and states
 * into it, and finish or cancel it. Two pieces of state, the authorization flag and the current
 * importer, gate every call, while the database manager does the actual start, finish and cancel
 * work. Admin callbacks get changeset notifications when an import starts and ends, and disposing
 * the session cancels any import still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    public class ImportObject : IImportApi, IDisposable
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly IAdminCallbackPool _callbackPool;
        private readonly IWindowsAuth _windowsAuth;
        private readonly IServerAdminManager _adminManager;
        private readonly IFileSystemProviderFactory _fileSystemProviderFactory;
        /// <summary>
        /// Set by StartImport and cleared by a FinishImport that completes; the data methods
        /// require it to be non-null.
        /// </summary>
        private IImporter _importer;
        private bool _adminAuthorized;

        public ImportObject(IDatabaseManager databaseManager, IAdminCallbackPool callbackPool, IWindowsAuth windowsAuth, IServerAdminManager adminManager, IFileSystemProviderFactory fileSystemProviderFactory)
        {
            _databaseManager = databaseManager;
            _callbackPool = callbackPool;
            _windowsAuth = windowsAuth;
            _adminManager = adminManager;
            _fileSystemProviderFactory = fileSystemProviderFactory;
        }

        /// <summary>
        /// An import still open when the session is disposed is cancelled, not finished.
        /// </summary>
        public void Dispose()
        {
            if (_importer != null)
            {
                _databaseManager.CancelImport(_importer);
            }
        }

        private void CheckImporter()
        {
            if (_importer == null)
            {
                throw new PilotServerException("There is no started import");
            }
        }

        private void CheckAdministrator()
        {
            if (!_adminAuthorized)
            {
                throw new PilotServerException("There is no authorized administrator");
            }
        }

        public void RootAuthorize(string login, string password, bool useWindowsAuth)
        {
            // Clearing the flag first means a failed attempt also removes any authorization gained
            // earlier in this session.
            _adminAuthorized = false;

            if (useWindowsAuth)
            {
                // With Windows auth the password arrives AES-encrypted and is decrypted before the
                // domain check; the other path passes it to the admin manager as it is.
                var domainLogin = _windowsAuth.Auth(login, AesEx.DecryptAes(password));
                if (!_adminManager.WinAuthorize(domainLogin))
                {
                    throw new PilotSecurityAccessDeniedException(
                        "Failed to authorize root via win auth",
                        new PilotSecurityAccessDeniedException("The user name or password is incorrect"));
                }
            }
            else
            {
                if (!_adminManager.Authorize(login, password))
                {
                    throw new PilotSecurityAccessDeniedException("Failed to authorize root", new PilotSecurityAccessDeniedException("The user name or password is incorrect"));
                }
            }

            // Reached only when neither branch threw.
            _adminAuthorized = true;
        }

        public List<string> GetDatabasesNames()
        {
            CheckAdministrator();

            return _databaseManager.GetDatabaseNames().ToList();
        }

        public DDatabaseImportInfo StartImport(string databaseName, string databaseDirectory, string fileArchiveFolder)
        {
            CheckAdministrator();

            // Each session allows only one import at a time; a second start must wait for
            // FinishImport.
            if (_importer != null)
            {
                throw new PilotServerException("Import is already started");
            }

            // If the manager throws, _importer stays null. If any of the three reads below throws,
            // it stays set, and any new start is refused until FinishImport or Dispose.
            _importer = _databaseManager.StartImport(databaseName, databaseDirectory, fileArchiveFolder);

            var info = new DDatabaseImportInfo();
            info.Metadata = _importer.GetMetadata();
            info.RootObject = _importer.GetRootObject();
            info.TasksRootObject = _importer.GetTasksRootObject();

            // Admin callbacks are notified with a changeset that carries this database's name.
            _callbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));

            return info;
        }

        public void FinishImport(bool cancelled)
        {
            CheckImporter();

            if (cancelled)
            {
                _databaseManager.CancelImport(_importer);
            }
            else
            {
                _databaseManager.FinishImport(_importer);
            }

            // Cleared only after the manager call returns, so if finishing or cancelling throws,
            // the importer is kept and Dispose cancels it later.
            _importer = null;

            _callbackPool.NotifyChangeset(new DatabaseChangeset());
        }

        public void UpsertPerson(DPerson person)
        {
            // Data calls check only for an importer; the administrator check already happened in
            // StartImport, which is the only place that sets one.
            CheckImporter();

            _importer.UpsertPerson(person);
        }

        public void UpsertType(MType type)
        {
            CheckImporter();

            _importer.UpsertType(type);
        }

        public void UpsertObject(DObject obj)
        {
            CheckImporter();

            _importer.UpsertObject(obj);
        }

        public void UploadFileChunk(Guid id, byte[] buffer, long pos)
        {
            CheckImporter();

            _importer.PutFileChunk(id, buffer, pos);
        }

        public void PutFileInArchive(DFileBody fileBody)
        {
            CheckImporter();

            _importer.PutFileInArchive(fileBody);
        }

        public void CreateOrganisationUnit(DOrganisationUnit organisationUnit)
        {
            CheckImporter();

            _importer.CreateOrganisationUnit(organisationUnit);
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            CheckAdministrator();

            return _fileSystemProviderFactory.GetFileSystemProvider().GetChildNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            CheckAdministrator();

            try
            {
                // Only IOException is rewrapped; other failures, such as access or argument
                // errors, propagate with their own types.
                Directory.Move(oldPath, newPath);
            }
            catch (IOException exception)
            {
                throw new PilotServerException(exception.Message);
            }
        }

        public void DeleteFolder(string path)
        {
            CheckAdministrator();

            try
            {
                // The recursive delete removes everything inside the folder; any failure is
                // rewrapped and keeps only its message.
                Directory.Delete(path, true);
            }
            catch (Exception exception)
            {
                throw new PilotServerException(exception.Message);
            }
        }

        public void CreateFolder(string path)
        {
            CheckAdministrator();

            // Directory.CreateDirectory returns without error for an existing directory, so this
            // check is what makes an existing path an error.
            if (Directory.Exists(path))
                throw new PilotServerException(string.Format("Directory {0} already exists", path));

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (IOException exception)
            {
                throw new PilotServerException(exception.Message);
            }
        }

        public void UpdateState(IEnumerable<MUserState> states)
        {
            CheckImporter();

            _importer.UpdateState(states);
        }
    }
}
