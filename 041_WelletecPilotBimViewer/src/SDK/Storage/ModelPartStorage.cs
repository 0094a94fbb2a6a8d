/*
 * Keeps one storage per file version of a model part, keyed by the file's creation time, and
 * answers queries as of a chosen time. Lookups walk the versions at or before that time from
 * newest to oldest, so a later version overrides an earlier one for the same element. An element
 * counts as gone if a version between the one that holds it and the requested time marks it
 * deleted. Update brings the set of versions in line with a new file list, creating missing
 * versions and disposing dropped ones, and Dispose releases every version.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.SDK.Storage
{
    public class ModelPartStorage: IDisposable
    {
        private readonly IFileProvider _fileProvider;
        private readonly Guid _modelPartId;
        /// <summary>
        /// Keys are IFile.Created values, and Dictionary.Add in CreateVersion throws if two files
        /// share a creation time.
        /// </summary>
        private readonly Dictionary<DateTime, ModelPartVersionStorage> _versions = new Dictionary<DateTime, ModelPartVersionStorage>();

        public ModelPartStorage(IFileProvider fileProvider, Guid modelPartId, IEnumerable<IFile> files)
        {
            _fileProvider = fileProvider;
            _modelPartId = modelPartId;
            InitVersions(files);
        }

        public IEnumerable<DateTime> GetVersions()
        {
            return _versions.Keys.OrderBy(v => v);
        }

        public IModelElement LoadRootElement(DateTime version)
        {
            // Returns the root from the newest version at or before the given time that has one,
            // and null if no version qualifies or none has a root.
            foreach (var v in GetLessOrEqualVersionsDescending(version))
            {
                var root = _versions[v].LoadRootElement();
                if (root != null)
                {
                    return root;                    
                }
            }

            return null;
        }

        public IEnumerable<IModelElement> LoadElements(DateTime version)
        {
            var elements = new Dictionary<Guid, IModelElement>();

            // Going newest first, the first copy of an element id that is seen wins, and
            // GetElementVersion drops ids that a later version up to the requested time deletes.
            // For example, with versions T1, T2 and T3 and a request at T2, T2's elements come
            // first, then those of T1 not already taken.
            foreach (var e in _versions.Where(v => v.Key <= version).OrderByDescending(v => v.Key).Select(v => v.Value))
            {
                foreach (var ie in e.LoadElements())
                {
                    if (ie != null && !elements.ContainsKey(ie.Id.ElementId) && GetElementVersion(ie.Id.ElementId, version) != null)
                    {
                        elements.Add(ie.Id.ElementId, ie);
                    }
                }
            }

            return elements.Values;
        }

        public IModelElement LoadElement(Guid id, DateTime version)
        {
            var elementVersion = GetElementVersion(id, version);
            // GetElementVersion chooses which version's storage serves the element, and is null
            // when the element is absent or deleted at that time.
            return elementVersion == null ? null : _versions[elementVersion.Value].LoadElement(id);
        }

        public IEnumerable<IModelElement> LoadChildElements(Guid parentId, DateTime version)
        {
            var ids = new HashSet<Guid>();
            var result = new List<IModelElement>();
            foreach (var v in GetLessOrEqualVersionsDescending(version))
            {
                foreach (var e in _versions[v].LoadChildElements(parentId))
                {
                    ids.Add(e.Id.ElementId);
                }
            }

            foreach (var id in ids)
            {
                var e = LoadElement(id, version);
                if (e != null)
                {
                    result.Add(e);
                }
            }

            return result;
        }

        public IEnumerable<IPropertySet> LoadElementProperties(Guid id, DateTime version)
        {
            var elementVersion = GetElementVersion(id, version);
            return elementVersion == null ? Enumerable.Empty<IPropertySet>() : _versions[elementVersion.Value].LoadElementProperties(id);
        }

        public IEnumerable<IMeshInstance> LoadElementMeshInstances(Guid id, DateTime version)
        {
            var elementVersion = GetElementVersion(id, version);
            return elementVersion == null ? Enumerable.Empty<IMeshInstance>() : _versions[elementVersion.Value].LoadElementMeshInstances(id);
        }

        public IMeshDefinition LoadMeshDefinition(Guid id)
        {
            // Searches all versions newest first, whatever their time.
            foreach (var v in _versions.Keys.OrderByDescending(v => v))
            {
                var root = _versions[v].LoadMeshDefinition(id);
                if (root != null)
                {
                    return root;
                }
            }

            return null;
        }

        public void Update(List<IFile> files)
        {
            // Versions held now but missing from the new list are found before any version is
            // created, so a newly created version is never in forDelete.
            var filesVersions = new HashSet<DateTime>(files.Select(f => f.Created));
            var forDelete = _versions.Keys.Where(v => !filesVersions.Contains(v)).ToList();
            foreach (var f in files)
            {
                if (!_versions.ContainsKey(f.Created))
                {
                    CreateVersion(f);
                }
            }

            foreach (var v in forDelete)
            {
                DeleteVersion(v);
            }
        }

        private void InitVersions(IEnumerable<IFile> files)
        {            
            foreach (var f in files)
            {
                CreateVersion(f);
            }
        }

        private void CreateVersion(IFile file)
        {
            _versions.Add(file.Created, new ModelPartVersionStorage(_fileProvider, _modelPartId, file));
        }

        private void DeleteVersion(DateTime version)
        {
            _versions[version].Dispose();
            _versions.Remove(version);
        }

        /// <summary>
        /// Returns the newest version at or before the given time that holds the element, unless a
        /// later version, still no later than that time, marks it deleted. For example, if only T1
        /// holds the element and T2 marks it deleted, a request at T3 gives null and a request at
        /// T1 gives T1.
        /// </summary>
        private DateTime? GetElementVersion(Guid id, DateTime version)
        {
            var versions = GetLessOrEqualVersionsDescending(version);
            // An empty list means no version exists at or before the given time.
            if (!versions.Any())
            {
                return null;
            }

            foreach(var v in versions)
            {
                var vs = _versions[v];
                if (vs.HasElement(id))
                {
                    // если элемент удален в будущих версия, то его уже нет
                    foreach(var fv in GetGreaterVersionsAscending(v).Where(gv => gv <= version))
                    {
                        if (_versions[fv].IsElementDeleted(id))
                        {
                            return null;
                        }
                    }

                    return v;
                }
            }

            return null;
        }

        private List<DateTime> GetLessOrEqualVersionsDescending(DateTime version)
        {
            return _versions.Keys.Where(v => v <= version).OrderByDescending(v => v).ToList();
        }

        private List<DateTime> GetGreaterVersionsAscending(DateTime version)
        {
            return _versions.Keys.Where(v => v > version).OrderBy(v => v).ToList();
        }

        public void Dispose()
        {
            foreach (var v in _versions.Values)
            {
                v.Dispose();
            }
        }
    }
}
