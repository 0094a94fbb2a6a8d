/*
 * Holds the changeset data passed to the constructor and exposes it read-only through
 * ChangesetData.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Automation
{
    public class ChangesetDataContext : IChangesetDataContext
    {
        public ChangesetDataContext(INChangesetData changesetData)
        {
            ChangesetData = changesetData;
        }

        public INChangesetData ChangesetData { get; }
    }
}
