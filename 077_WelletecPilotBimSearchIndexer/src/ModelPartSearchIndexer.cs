/*
 * Owns one SQLite index file per model part and indexes the properties of that part's elements.
 * The constructor opens the file for writing inside a transaction and builds an IndexWriter on
 * that connection. IndexProperties can then be called any number of times. Dispose must run for
 * the data to be committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Tools;

namespace Welletec.Pilot.Bim.Search.Indexer
{
    public class ModelPartSearchIndexer : IModelPartSearchIndexer
    {
        private readonly IndexDatabaseCreator _indexDataBaseCreator;
        private readonly IndexWriter _writer;

        public ModelPartSearchIndexer(string directoryForIndexDatabase, Guid modelPartId) 
        {
            if (!Directory.Exists(directoryForIndexDatabase))
                throw new DirectoryNotFoundException("directoryForIndexDatabase");

            // The file name is the model part Guid followed by the .indexbm2 extension, placed in
            // the given directory.
            var path = Path.Combine(directoryForIndexDatabase, $"{modelPartId}{".indexbm2"}");

            _indexDataBaseCreator = new IndexDatabaseCreator();

            var connection = _indexDataBaseCreator.ConnectWrite(path, modelPartId);
            _writer = new IndexWriter(connection);
        }

        public void IndexProperties(Guid elementId, IReadOnlyCollection<ElementPropertySet> properties, IIfcPropertiesTypesCache propertiesTypesCache = null)
        {
            _writer.Fill(elementId, properties, propertiesTypesCache);
        }

        /// <summary>
        /// The writer's commands are released first. The creator then builds the indexes, commits,
        /// vacuums and closes the connection the writer used.
        /// </summary>
        public void Dispose()
        {
            _writer?.Dispose();
            _indexDataBaseCreator?.Dispose();
        }
    }
}
