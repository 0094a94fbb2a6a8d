/*
 * Returns issue user states for a journal type, looked up by that type's name.
 */
using Welletec.Pilot.SDK;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails.IssuesSearch
{
    public interface IObjectsRepositoryWrapper
    {
        IEnumerable<IUserState> GetIssuesStates(string journalTypeName);
    }
}
