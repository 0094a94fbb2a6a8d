/*
 * Wraps a collision result writer on the given path and pairs it with document info that reports
 * the fixed name "file.crbm" and the creation-time UTC clock for all three timestamps.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimServer.Process.ObjectCreate;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    class CollisionResultFile : IDisposable
    {
        private readonly ICollisionDetectorResultWriter _writer;
        private readonly DataModifier.DocumentInfo _info;

        public CollisionResultFile(string path)
        {
            _writer = new CollisionDetectorWriter(path);
            _info = DocumentInfoExtensions.CreateDocumentInfo("file.crbm", path, DateTime.UtcNow, DateTime.UtcNow,
                DateTime.UtcNow);
        }

        public void AddResults(ICollisionResults result)
        {
            // Every item is inserted or updated and relations are built inside one transaction. If
            // any step throws, the transaction is disposed without Commit.
            using (var trans = _writer.BeginTransaction())
            {
                foreach (var item in result)
                {
                    _writer.InsertOrUpdate(item.Dto);
                }
                _writer.BuildRelations();
                trans.Commit();
            }
        }

        public DataModifier.DocumentInfo GetDocumentInfo()
        {
            return _info;
        }

        public void Dispose()
        {
            // Only the writer is disposed; the file at the path stays.
            _writer?.Dispose();
        }
    }
}
