/*
 * Tracks a watched folder: it reports whether tracking is supported, holds a settable watch path,
 * starts with processCurrent defaulting to true, tests files for support and imports files
 * asynchronously under a target parent id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IUserFolderDocumentTracker
    {
        bool IsSupported { get; }
        string WatchPath { get; set; }
        void Start(bool processCurrent = true);
        bool IsSupportedFile(string filePath);
        Task ImportFiles(IEnumerable<string> filePaths, Guid targetParentId);
    }
}
