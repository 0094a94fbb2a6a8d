/*
 * Holds one version-history entry: version id, UTC creation time, owner name and change reason
 * from the version list, plus that version's files.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using Welletec.Pilot.DataClasses;
    using System;
    using System.Collections.Generic;

    internal class HistoryData
    {
        public int VersionId { get; private set; }

        public DateTime Created { get; private set; }

        public string Creator { get; private set; }

        public string Reason { get; private set; }

        /// <summary>
        /// Starts empty; AddHistory fills it as file rows arrive.
        /// </summary>
        public List<DFile> Files { get; private set; }

        public HistoryData(int versionId, DateTime created, string creator, string reason)
        {
            this.VersionId = versionId;
            this.Created = created;
            this.Creator = creator;
            this.Reason = reason;
            this.Files = new List<DFile>();
        }
    }
}
