using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Bulk import into a new database: a root administrator authorizes, starts an import, upserts
    /// people, types, objects and files, and finishes (or cancels) it.
    /// </summary>
    public interface IImportApi
    {
        void RootAuthorize(string login, string password, bool useWindowsAuth);
        List<string> GetDatabasesNames();
        DDatabaseImportInfo StartImport(string databaseName, string databaseDirectory, string fileArchiveFolder);
        void FinishImport(bool cancelled);
        void UpsertPerson(DPerson person);
        void UpsertType(MType type);
        void UpsertObject(DObject obj);
        void UploadFileChunk(Guid id, byte[] buffer, long pos);
        void PutFileInArchive(DFileBody fileBody);
        void CreateOrganisationUnit(DOrganisationUnit organisationUnit);
        IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);
        void RenameFolder(string oldPath, string newPath);
        void DeleteFolder(string path);
        void CreateFolder(string path);
        void UpdateState(IEnumerable<MUserState> states);
    }
}
