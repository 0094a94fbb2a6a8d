/*
 * Reports that user-folder tracking is unsupported. Both support checks return false, and every
 * other member, including both WatchPath accessors, throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.AutoImport
{
    class NotSupportedUserFolderDocumentTracker : IUserFolderDocumentTracker
    {
        public bool IsSupported { get => false; }

        public string WatchPath { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public void Start(bool processCurrent = true)
        {
            throw new NotSupportedException();
        }

        public bool IsSupportedFile(string filePath)
        {
            return false;
        }

        public Task ImportFiles(IEnumerable<string> filePaths, Guid targetParentId)
        {
            throw new NotSupportedException();
        }
    }
}
