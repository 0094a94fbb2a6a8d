/*
 * Bundles a list of file Guids, a size predicate and a delete flag (true unless the caller says
 * otherwise) into one item for ILocalCacheCleanQueue.Enqueue.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class CleanOperationItem
    {
        public CleanOperationItem(List<Guid> files, FileSizeCondition condition, bool deleteFile = true)
        {
            // The caller's list is stored by reference, so later changes to it show through Files.
            Files = files;
            Condition = condition;
            DeleteFile = deleteFile;
        }

        public List<Guid> Files
        {
            get;
            private set;
        }

        public FileSizeCondition Condition
        {
            get;
            private set;
        }

        public bool DeleteFile { get; }
    }
}
