/*
 * Serializable settings data: a base with author, UTC change time and source object id, extended
 * with the source-file processing type.
 */
using System;
using Welletec.Pilot.BimUtils.SettingsData;

namespace PilotFilesListener.Settings
{
    [Serializable]
    public class CommonSettings : BimSettingsBase
    {
        public SourceFilesProcessingType SourceFilesProcessingType { get; set; }
    }

    [Serializable]
    public class BimSettingsBase
    {
        public int AuthorId { get; set; }
        public DateTime ChangedDateUtc { get; set; }
        public Guid SourceObjectId { get; set; }
    }
}
