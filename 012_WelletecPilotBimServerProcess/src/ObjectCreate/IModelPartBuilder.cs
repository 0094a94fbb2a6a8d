/*
 * Assembles one model part. It creates the part's empty, database, point cloud and index files.
 * Fill then writes the part into a change builder and returns the ids of files to delete.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public interface IModelPartBuilder
    {
        INObject ModelPart { get; }

        string CreateEmptyFile(string ext);
        IBimObjectStorage CreateBimDatabaseFile(DateTime timeStamp);
        IPointCloudStorage CreatePointCloudStorageFile();
        void CreateIndexBmFile(Guid fileId, DocumentInfo docInfo);

        void Fill(IObjectChangeBuilder builder, out List<Guid> filesToDelete);
        void DropFilesIfExists();
    }
}
