/*
 * Builds FileChangeInfo records that pair an IFC file version with its predecessor and its
 * coordination-model context, either for one change or for the whole history of an object. The
 * previous processed IFC is found by matching the Accessed times of ".bm" files in the model
 * part's snapshots against the IFC object's snapshot creation times. If that fails, it falls back
 * to an MD5 hash stored in a model part attribute. GetIfcFilesHistoryChain recreates the model
 * part before reading the coordination model and model part, so its records refer to the recreated
 * part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    public class IfcFileSearcher : IFileSearcher
    {
        private readonly IDataSource _dataSource;
        private readonly ICoordinationModelService _coordinationModelService;

        public IfcFileSearcher(IDataSource dataSource, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _coordinationModelService = coordinationModelService;
        }

        public IFileChangeInfo GetFile(INChange change)
        {
            // Describes the object in its state after the change.
            return GetFile(change.New);
        }

        public IFileChangeInfo GetFile(INObject ifcObject)
        {
            var project = _coordinationModelService.GetProject(ifcObject.Id);
            var coordinationModel = _coordinationModelService.GetCoordinationModel(ifcObject.Id);
            var modelPart = _coordinationModelService.GetModelPart(ifcObject.Id);
            // Null when no snapshot matches a ".bm" timestamp and no stored hash matches an IFC
            // file.
            var previousIfcFile = GetLastProcessedIfc(ifcObject.Id);
            // Version is the number of earlier snapshots, so an object with two previous snapshots
            // yields version 2; the file and timestamp come from the current snapshot.
            var ifcFileChangeInfo = new FileChangeInfo
            {
                IfcObject = ifcObject,
                Version = ifcObject.PreviousFileSnapshots.Count,
                IfcPreviousFile = previousIfcFile,
                IfcFile = ifcObject.GetFile(),
                VersionTimestamp = ifcObject.ActualFileSnapshot.Created,
                Project = project,
                CoordinationModel = coordinationModel,
                ModelPart = modelPart,
                FileName = ifcObject.GetFileName()
            };
            return ifcFileChangeInfo;
        }

        /// <summary>
        /// Rebuilds one record per processed version, oldest first, with each record linked to the
        /// IFC of the version before it.
        /// </summary>
        public List<IFileChangeInfo> GetIfcFilesHistoryChain(INObject ifcObject, INObject oldModelPart)
        {
            var result = new List<IFileChangeInfo>();

            // The existence and recycle-bin checks are called before any snapshot is read and
            // before the model part is recreated.
            oldModelPart.IsModelPartExists();
            ifcObject.IsIfcObjectExists().IsIfcObjectNotInRecycleBin();

            // Snapshots without files are dropped, and the rest are ordered by creation time so
            // that list index equals version number.
            var processedSnapshots = ifcObject.AllSnapshots().Where(x => x.Files.Any()).OrderBy(x => x.Created).ToList();
            // Collects ".bm" files from model part snapshots not marked "Reprocessing", oldest
            // first; the extension match is case-sensitive.
            var modelPartSnapshots = oldModelPart.AllSnapshots().Where(x => x.Reason != "Reprocessing").SelectMany(x => x.Files).Where(x => Path.GetExtension(x.Name) == ".bm").OrderBy(x => x.Created).ToList();

            // With no ".bm" files, every file-carrying snapshot becomes a version and the
            // timestamps fall back to the snapshots' own.
            if (modelPartSnapshots.Any())
            {
                // Fewer IFC snapshots than ".bm" versions cannot be matched one to one, so the
                // method stops before recreating anything.
                if (processedSnapshots.Count < modelPartSnapshots.Count)
                {
                    throw new Exception($"Cannot reconstruct model part versions, expected files count \"{processedSnapshots.Count}\", versions count \"{modelPartSnapshots.Count}\"");
                }

                // After this call processedSnapshots has exactly as many entries as
                // modelPartSnapshots, which keeps modelPartSnapshots[i] in range below.
                processedSnapshots = FilterSnapshotsWithoutVersions(modelPartSnapshots, processedSnapshots);
            }

            // The method blocks until recreation finishes; the coordination model and model part
            // read next must come after it to refer to the new part.
            _coordinationModelService.RecreateModelPartAsync(oldModelPart).Wait();
            var coordinationModel = _coordinationModelService.GetCoordinationModel(ifcObject.Id);
            var actualModelPart = _coordinationModelService.GetModelPart(ifcObject.Id);

            for (int i = 0; i < processedSnapshots.Count; i++)
            {
                var processedSnapshot = processedSnapshots[i];
                // First throws if a snapshot has no file ending in ".ifc" (case-insensitive).
                var ifcFile = processedSnapshot.Files.First(x => x.Name.ToLower().EndsWith(".ifc"));
                INFile ifcPreviousFile = null;
                // Version 0 has no predecessor, so its previous file stays null.
                if (i != 0)
                {
                    var previousPackBim = processedSnapshots[i - 1].Files;
                    ifcPreviousFile = previousPackBim.First(x => x.Name.ToLower().EndsWith(".ifc"));
                }
                
                // For example, with three matched ".bm" files, version 1 takes the second ".bm"
                // file's Created as PreviousVersionTimestamp and the second snapshot's Created as
                // VersionTimestamp.
                var ifcFileChangeInfo = new FileChangeInfo
                {
                    IfcObject = ifcObject,
                    Version = i,
                    IfcPreviousFile = ifcPreviousFile,
                    IfcFile = ifcFile,
                    VersionTimestamp = processedSnapshots[i].Created,
                    PreviousVersionTimestamp = modelPartSnapshots.Any() ? modelPartSnapshots[i].Created : processedSnapshots[i].Created,
                    CoordinationModel = coordinationModel,
                    ModelPart = actualModelPart,
                    FileName = ifcObject.GetFileName()
                };

                result.Add(ifcFileChangeInfo);
            }

            return result;
        }

        /// <summary>
        /// Keeps each snapshot whose Created equals the Accessed time of some ".bm" file. For
        /// example, 4 snapshots with 2 matching times return those 2. If only 1 matches, or if two
        /// snapshots share a matched time, the counts differ and the method throws.
        /// </summary>
        public List<INFilesSnapshot> FilterSnapshotsWithoutVersions(List<INFile> allBms, List<INFilesSnapshot> snapshots)
        {
           var originSet = snapshots.Where(x => allBms.Any(y => y.Accessed == x.Created)).ToList();

            if (originSet.Count != allBms.Count)
            {
                throw new Exception($"Cannot reconstruct model part versions, expected files count \"{originSet.Count}\", versions count \"{allBms.Count}\"");
            }

            return originSet;
        }

        /// <summary>
        /// Получает последний снепшот, обработанный конвертером для заданного объекта.
        /// Если снепшот сброшен в истории (была ошибка конвертации),
        /// то возвращает последний успешно обработанный снепшот.
        /// </summary>
        public INFilesSnapshot GetLastProcessedSnapshot(Guid ifcObjectId)
        {
            var modelPart = _coordinationModelService.GetModelPart(ifcObjectId);
            if (modelPart == null)
            {
                return null;
            }

            // DefaultIfEmpty makes Max return default(DateTime) when there are no ".bm" files,
            // where it would otherwise throw on an empty sequence.
            var lastBmTimestamp = modelPart.AllSnapshots().SelectMany(x => x.Files).Where(x => Path.GetExtension(x.Name) == ".bm").Select(f => f.Accessed).DefaultIfEmpty().Max();

            if (lastBmTimestamp == default(DateTime))
            {
                return null;
            }

            var ifcObject = _dataSource.GetObject(ifcObjectId);
            if (ifcObject == null)
            {
                return null;
            }
            // The timestamp must match a snapshot's creation time exactly, or the result is null.
            return ifcObject.AllSnapshots().FirstOrDefault(x => x.Created == lastBmTimestamp);
        }

        /// <summary>
        /// Tries the timestamp match first and uses the stored-hash lookup only when that yields no
        /// snapshot.
        /// </summary>
        private INFile GetLastProcessedIfc(Guid ifcObjectId)
        {
            var snapshot = GetLastProcessedSnapshot(ifcObjectId);
            if (snapshot == null)
            {
                return GetLastProcessedIfcBasedOnMd5(ifcObjectId);
            }
            // Can still be null if the matched snapshot holds no ".ifc" file.
            return snapshot.Files.FirstOrDefault(x => x.Name.ToLower().EndsWith(".ifc"));
        }

        private INFile GetLastProcessedIfcBasedOnMd5(Guid ifcObjectId)
        {
            var modelPart = _coordinationModelService.GetModelPart(ifcObjectId);
            if (modelPart == null)
            {
                return null;
            }
            // When the attribute is absent, FirstOrDefault returns a default entry whose Value is
            // null, so the null-conditional access yields null.
            var hashInString = modelPart.Attributes.FirstOrDefault(a => a.Key == "last_processed_ifc_md5").Value?.StrValue;

            if (string.IsNullOrEmpty(hashInString))
            {
                return null;
            }

            // Requires at least 32 hex characters; a shorter or non-hex value makes ConvertBack
            // throw.
            var md5 = Md5Converter.ConvertBack(hashInString);

            var ifcObject = _dataSource.GetObject(ifcObjectId);
            if (ifcObject == null)
            {
                return null;
            }

            // Searches every snapshot, so the first file with an equal hash is returned in
            // snapshot order.
            var files = ifcObject.AllSnapshots().SelectMany(o => o.Files).Where(x => x.Name.ToLower().EndsWith(".ifc"));
            return files.FirstOrDefault(f => f.Md5.Equals(md5));
        }
    }
}
