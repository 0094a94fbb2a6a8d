/*
 * Wraps a model-check result writer bound to one file path. The constructor opens the writer and
 * builds a document description. AddResults streams results into the writer. Dispose finishes the
 * file, so call it only after the last AddResults.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    internal class BimModelCheckResultFile : IDisposable
    {
        private readonly IBimModelCheckWriter _writer;
        private readonly DocumentInfo _info;

        public BimModelCheckResultFile(string path)
        {
            _writer = new BimModelCheckWriter(path);
            // The three timestamps come from separate UtcNow reads, so they can differ by a few
            // ticks.
            _info = DocumentInfoExtensions.CreateDocumentInfo("file.imcbm2", path, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
        }

        /// <summary>
        /// Each result is written under its dictionary key. An empty dictionary or empty list
        /// writes nothing.
        /// </summary>
        public void AddResults(Dictionary<string, List<IBimModelCheckResult>> checkResults)
        {
            foreach (var kv in checkResults)
            {
                foreach (var result in kv.Value)
                    _writer.InsertOrUpdate(kv.Key, result);
            }
        }

        public DocumentInfo GetDocumentInfo()
        {
            return _info;
        }

        public void Dispose()
        {
            // Relations are built once, after every result has been inserted, and before the
            // writer is released.
            _writer.BuildRelations();
            _writer.Dispose();
        }
    }
}
