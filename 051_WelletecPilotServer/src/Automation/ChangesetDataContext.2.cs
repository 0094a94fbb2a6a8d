/*
 * Holds the changeset data given at construction, exposed read-only through IChangesetDataContext.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.DataClasses;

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
