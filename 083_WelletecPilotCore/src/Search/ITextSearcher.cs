using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Provider for full text search operations by file content 
    /// </summary>
    public interface ITextSearcher : IDisposable
    {
        /// <summary>
        /// Indexes the given file's content for the object; typeId is passed with each add or
        /// update.
        /// </summary>
        void SearchAdd(DObject dObject, DFile file, int typeId);

        void SearchUpdate(DObject dObject, DFile file, int typeId);

        /// <summary>
        /// Removal takes only the object id, so it drops that object's indexed content rather than
        /// a single file.
        /// </summary>
        void SearchRemove(Guid objectId);

        /// <summary>
        /// Results go to the response channel instead of a return value, and the search runs on
        /// behalf of personId.
        /// </summary>
        void SearchRequest(DSearchDefinition searchDefinition, int personId, ISearchResponseChannel response);

        string Connect();

        void Disconnect();
    }
}
