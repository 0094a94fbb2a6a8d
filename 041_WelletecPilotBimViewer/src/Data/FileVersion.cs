using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// One version of a model part: the model file of that version, who made it, the source file it
    /// was converted from, and whether it came from a rebuild rather than a new source file.
    /// </summary>
    public class FileVersion
    {
        public Guid ModelPartId { get; set; }

        public IFile File { get; set; }

        public IPerson Creator { get; set; }

        public Guid SourceFileId { get; set; }

        public bool IsRebuild { get; set; }
    }
}
