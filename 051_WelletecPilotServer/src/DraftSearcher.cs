/*
 * Gives one search database, identified by a Guid, its own handle on a search queue that other
 * databases share. Each call is forwarded to the queue with the Guid in string form as the
 * database id, so one queue can serve several searchers at once. Construction checks the arguments
 * and queues the creation of the database with its folder. Indexing, removal, searches, status and
 * teardown then go through the same queue in call order.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class DraftSearcher : IDraftSearcher
    {
        private readonly string _fileArchiveFolder;
        private readonly IDraftSearcherQueue _queue;
        private readonly Guid _databaseId;

        /// <summary>
        /// databaseFolder is not checked, and an empty Guid is rejected with ArgumentNullException.
        /// The create job is queued only after every field is set.
        /// </summary>
        public DraftSearcher(Guid databaseId, string fileArchiveFolder, string databaseFolder, IDraftSearcherQueue queue)
        {
            if (queue == null)
                throw new ArgumentNullException(nameof(queue));
            if (fileArchiveFolder == null)
                throw new ArgumentNullException(nameof(fileArchiveFolder));
            if (databaseId == Guid.Empty)
                throw new ArgumentNullException(nameof(databaseId));

            _fileArchiveFolder = fileArchiveFolder;
            _queue = queue;
            _databaseId = databaseId;
            queue.CreataDatabase(_databaseId.ToString(), databaseFolder);
        }

        /// <summary>
        /// The removal is queued before the update, so the queue runs them in that order and the
        /// object is reindexed from scratch. The indexed file lives in the archive under the body
        /// id, and its type comes from the extension of the file name: "plan.dwg" gives ".dwg".
        /// </summary>
        public void SearchUpdate(Guid objectId, DFile file)
        {
            _queue.SearchRemove(_databaseId.ToString(), objectId);

            var filePath = DirectoryHelper.GetFileArchivePath(file.Body.Id, _fileArchiveFolder);
            _queue.SearchUpdate(_databaseId.ToString(), objectId, filePath, System.IO.Path.GetExtension(file.Name));
        }

        public void SearchRemove(Guid objectId)
        {
            _queue.SearchRemove(_databaseId.ToString(), objectId);
        }

        public void SearchRequest(DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response)
        {
            _queue.SearchRequest(_databaseId.ToString(), searchDefinition, personId, response);
        }

        /// <summary>
        /// Returns whatever status string the queue reports for this database, or null if the queue
        /// has none.
        /// </summary>
        public string Connect()
        {
            return _queue.Connect(_databaseId.ToString());
        }

        public void Disconnect()
        {
            _queue.DisconnectDatabase(_databaseId.ToString());
        }

        public void RemoveDatabase()
        {
            _queue.RemoveDatabase(_databaseId.ToString());
        }

        public void Dispose()
        {
            // The queue is shared by the searchers of every database, so disposing one searcher
            // leaves it running for the others.
        }
    }
}
