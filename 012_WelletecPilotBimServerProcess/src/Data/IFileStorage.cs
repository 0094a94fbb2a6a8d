/*
 * File storage that creates and deletes files by id and opens stored files, optionally under a
 * separate id.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public interface IFileStorage : IFileStorageProvider
    {
        string CreateFile(Guid fileId, string ext);
        void DeleteFile(Guid fileId);

        IFileInfo OpenFile(INFile file);
        IFileInfo OpenFile(INFile file, Guid id);
    }
}
