/*
 * Merges one model-part database file into a cache database through an IModelPartDatabaseWriter
 * and then, if asked, deletes the source file. Sources at version 2 or above go to the writer's
 * own Merge. Older ones are copied row by row: nodes, tessellations and attributes are read on
 * three parallel tasks inside one writer transaction. ValidateCache ignores modelPartStorage and
 * opens a new writer on the destination path.
 */
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.BimUtils;
using System.Data.Common;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimReaders;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.BimMergers
{
    public class BimDatabaseMerger : IBimDatabaseMerger
    {
        
        public IModelPartDatabaseWriter ValidateCache(string destination, IModelPartStorage modelPartStorage)
        {
            return new ModelPartDatabaseWriter(destination, true);
        }

        public void Merge(string source, IModelPartDatabaseWriter cacheDatabaseWriter, IModelPartInfo modelPartInfo, bool remove = true)
        {
            using (var tempDatabaseReader = new ModelPartDatabaseReader(source, modelPartInfo))
            {
                if (tempDatabaseReader.GetDatabaseVersion() >= 2)
                {
                    cacheDatabaseWriter.Merge(source);
                }
                else using (var transaction = cacheDatabaseWriter.BeginTransaction())
                {
                    var nodesMergeTask = Task.Run(() =>
                    {
                        foreach (var node in tempDatabaseReader.GetAllNodes())
                            cacheDatabaseWriter.AddNode(node, node.Revision);
                    });

                    var computationalGeometryTask = Task.Run(() =>
                    {
                        foreach (var tessellation in tempDatabaseReader.GetAllTessellations())
                            cacheDatabaseWriter.AddTessellation(tessellation.Id, tessellation.ModelMesh, tessellation.NodeId, tessellation.Revision);
                    });

                    var attributesMergeTask = Task.Run(() =>
                    {
                        foreach (var nodeAttribute in tempDatabaseReader.GetAllAttributes())
                            cacheDatabaseWriter.AddNodeAttributes(nodeAttribute.NodeId, nodeAttribute.Revision, nodeAttribute.Attributes);
                    });
                    // Commit runs only after all three copies finish. If any task throws, WaitAll
                    // throws an AggregateException, so the commit is skipped and the source file
                    // is kept.
                    Task.WaitAll(nodesMergeTask, attributesMergeTask, computationalGeometryTask);
                    transaction.Commit();
                } 
            }
            // Deletion comes after the reader's using block, so the reader no longer has the
            // source open.
            if (remove && File.Exists(source))
                File.Delete(source);
        }
    }
}
