/*
 * Finds the model file behind a change or an object, the last processed snapshot for an object id,
 * and an object's file history chain.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    internal interface IFileSearcher
    {
        IFileChangeInfo GetFile(INChange change);
        IFileChangeInfo GetFile(INObject ifcObject);
        INFilesSnapshot GetLastProcessedSnapshot(Guid ifcObjectId);
        List<IFileChangeInfo> GetIfcFilesHistoryChain(INObject ifcObject, INObject oldModelPart);
    }
}
