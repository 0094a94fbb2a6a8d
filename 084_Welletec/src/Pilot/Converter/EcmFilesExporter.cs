/*
 * Turns each source file of an object into its own child object of the project-file type, and
 * later gives clashing file titles unique names. ApplyEcmFiles creates and stores the children,
 * records each storage id against the child's Guid in the import cache, and adds child references
 * to the parent. PostUpdateEcmFiles relies on those cache entries to reload the children and
 * rewrite their titles. Both steps read and write the title through one shared attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter
{
    internal class EcmFilesExporter
    {
        /// <summary>
        /// Attribute key under which a child's title is read and written.
        /// </summary>
        private const string TitleAttributeName = "Title 4C281306-E329-423A-AF45-7B39EC30273F";

        private readonly ObjectsStorage _storage;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly MType _projectFileType;
        private readonly ImportCache _importCache;
        private readonly ExportSettings _exportSettings;

        public EcmFilesExporter(ObjectsStorage storage, AccessLevelExporter accessLevelExporter, MType projectFileType, ImportCache importCache, ExportSettings exportSettings)
        {
            _storage = storage;
            _accessLevelExporter = accessLevelExporter;
            _projectFileType = projectFileType;
            _importCache = importCache;
            _exportSettings = exportSettings;
        }

        public void ApplyEcmFiles(DObject ecmObject, ICollection<DFile> sourceFiles, int versionId)
        {
            foreach (var file in sourceFiles)
            {
                // Each file gets a fresh Guid and inherits the parent's creator. Its creation time
                // comes from the file body, so the later sort by Created follows file age.
                var fileObj = new DObject
                {
                    Id = Guid.NewGuid(),
                    LastChange = 0,
                    CreatorId = ecmObject.CreatorId,
                    Created = file.Body.Created,
                    TypeId = _projectFileType.Id,
                    ParentId = ecmObject.Id
                };
                SetProjectItemName(fileObj, file.Name);
                fileObj.ActualFileSnapshot.Files.Add(file);
                fileObj.ActualFileSnapshot.CreatorId = ecmObject.CreatorId;
                fileObj.ActualFileSnapshot.Created = file.Body.Created;
                _accessLevelExporter.ExportAccessLevels(versionId, fileObj, ecmObject, ecmObject.CreatorId, _exportSettings.IsExportAccessLevels);
                var id = _storage.StoreObject(fileObj);
                // Maps the storage id to the child's Guid; PostUpdateEcmFiles looks it up by Guid
                // to restore and re-store the same object.
                _importCache.SetEcmSourceObjectId(id, fileObj.Id);
                ecmObject.Children.Add(new DChild {ObjectId = fileObj.Id, TypeId = fileObj.TypeId});
            }
        }

        private static void SetProjectItemName(DObject fileObj, string name)
        {
            fileObj.Attributes[TitleAttributeName] = name;
        }

        private static string GetProjectItemName(DObject fileObj)
        {
            return (string)fileObj.Attributes[TitleAttributeName];
        }

        internal void PostUpdateEcmFiles(DObject ecmObject)
        {
            var type = _importCache.NewTypes.Find(x => x.Id == ecmObject.TypeId);
            // Renaming applies only to types that are both mountable and have files; other types
            // keep their exported titles.
            if (!type.IsMountable || !type.HasFiles)
            {
                return;
            }

            var versionIds = new List<DObject>();
            foreach (var child in ecmObject.Children.Where(c => c.TypeId == _projectFileType.Id))
            {
                var versionId = _importCache.GetEcmSourceVersionId(child.ObjectId);
                DObject childObject = _storage.RestoreObject(versionId);
                // Children whose stored object cannot be restored are skipped and keep their
                // title.
                if (childObject != null)
                {
                    versionIds.Add(childObject);
                }
            }

            if (!versionIds.Any())
            {
                return;
            }

            // Oldest first, so the earliest file keeps its plain name and later ones receive
            // numbered names.
            var sorted = versionIds.OrderBy(x => x.Created);
            // Case-insensitive, so Plan.dwg and plan.DWG count as the same name.
            var conflictingNameTable = new Dictionary<string, Guid>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var childObject in sorted)
            {
                var name = GetProjectItemName(childObject);
                var resolvedName = GetConflictName(name, conflictingNameTable);
                conflictingNameTable.Add(resolvedName, childObject.Id);
                SetProjectItemName(childObject, resolvedName);

                var versionId = _importCache.GetEcmSourceVersionId(childObject.Id);
                _storage.StoreObject(versionId, childObject);
            }
        }

        /// <summary>
        /// Returns desiredName if it is free, otherwise tries numbered names until one is unused.
        /// Three files named report.pdf become report.pdf, report (2).pdf and report (3).pdf.
        /// </summary>
        private string GetConflictName(string desiredName, IDictionary<string, Guid> nameTable)
        {
            if (!nameTable.ContainsKey(desiredName))
            {
                return desiredName;
            }

            int conflictIndex = 1;
            while (true)
            {
                var newName = ResolveName(conflictIndex, desiredName);
                if (!nameTable.ContainsKey(newName))
                {
                    return newName;
                }

                conflictIndex++;
            }
        }

        private string ResolveName(int conflictIndex, string desiredName)
        {
            var filename = Path.GetFileNameWithoutExtension(desiredName);
            var extension = Path.GetExtension(desiredName);
            // Numbering starts at 2 because conflictIndex starts at 1 and one is added. The
            // extension stays last, so a.b.txt becomes a.b (2).txt and README becomes README (2).
            return $"{filename} ({conflictIndex + 1}){extension}";
        }
    }
}
