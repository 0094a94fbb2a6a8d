/*
 * Holds every stored version of one model part, keyed by the file's Created time, with one
 * ModelPartVersionStorage per version. Queries for a version look at all versions up to and
 * including it. The newest version that has an element supplies it, unless a later version up to
 * the requested one marks it deleted. Update keeps the set in step with the current file list, and
 * Dispose releases every version storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.DataProvider.Data;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;


namespace Welletec.Pilot.Bim.DataProvider
{
    public class ModelPartStorage : IDisposable
    {
        private readonly IIfcAttributeFormatter _ifcAttributeFormatter;
        private readonly IDataFileProvider _fileProvider;
        private readonly Guid _modelPartId;
        /// <summary>
        /// Versions are keyed by creation time only, so two files with the same Created value make
        /// Add throw ArgumentException.
        /// </summary>
        private readonly Dictionary<DateTime, ModelPartVersionStorage> _versions = new Dictionary<DateTime, ModelPartVersionStorage>();

        public ModelPartStorage(IIfcAttributeFormatter ifcAttributeFormatter, IDataFileProvider fileProvider, Guid modelPartId, IEnumerable<IDataFile> files)
        {
            _ifcAttributeFormatter = ifcAttributeFormatter;
            _fileProvider = fileProvider;
            _modelPartId = modelPartId;
            InitVersions(files);
        }

        public IEnumerable<DateTime> GetVersions()
        {
            return _versions.Keys.OrderBy(v => v);
        }

        /// <summary>
        /// Walks versions newest first and returns the first root found at or before the requested
        /// version, tagged with the version it came from.
        /// </summary>
        public IModelElement LoadRootElement(DateTime version)
        {
            foreach (var ver in GetLessOrEqualVersionsDescending(version))
            {
                var (id, node) = _versions[ver].LoadRootElement();
                if (node != null)
                {
                    return NodeToElement((id, node), ver);
                }
            }

            return null;
        }

        /// <summary>
        /// Stamps the node with this part's id so the element knows which model part it belongs to.
        /// </summary>
        private IModelElement NodeToElement((Guid? id, IfcNode node) ifcNode, DateTime version)
        {
            if (ifcNode.node == null)
            {
                return null;
            }

            ifcNode.node.ModelPartInfo = new PartialModelPartInfo(_modelPartId);
            return new ModelElement(ifcNode.node, version);
        }

        public IEnumerable<IModelElement> LoadElements(DateTime version)
        {
            var versions = new Dictionary<Guid, IModelElement>();
            // Versions are taken oldest first, so later versions override earlier ones here.
            foreach (var ver in _versions.Where(v => v.Key <= version).OrderBy(v => v.Key).Select(v => v.Value))
            {
                foreach (var node in ver.LoadElements())
                {
                    var (id, _) = node;
                    // A deletion in a later version removes the element collected from an earlier
                    // one. For example, A added in v1, deleted in v2 and re-added in v3 ends up as
                    // A from v3 when queried at v3. Nodes without an id are skipped.
                    if (id.HasValue && ver.IsElementDeleted(id.Value))
                    {
                        versions.Remove(id.Value);
                        continue;
                    }

                    if (id.HasValue)
                    {
                        versions[id.Value] = NodeToElement(node, ver.Version);
                    }
                }
            }

            return versions.Values;
        }

        /// <summary>
        /// Resolved through GetElementVersion, so a deleted element returns null even if an older
        /// version still has it.
        /// </summary>
        public IModelElement LoadElement(Guid id, DateTime version)
        {
            var ver = GetElementVersion(id, version);
            if (ver.HasValue)
            {
                return NodeToElement(_versions[ver.Value].LoadElement(id), ver.Value);
            }

            return null;
        }

        /// <summary>
        /// Child ids from all eligible versions are merged without duplicates, then each id is
        /// resolved through LoadElement. Deleted children drop out, and each child comes from its
        /// newest version.
        /// </summary>
        public IEnumerable<IModelElement> LoadChildElements(Guid parentId, DateTime version)
        {
            var hashSet = new HashSet<Guid>();
            var children = new List<IModelElement>();
            foreach (var ver in GetLessOrEqualVersionsDescending(version))
            {
                foreach (var node in _versions[ver].LoadChildElements(parentId))
                {
                    hashSet.Add(node.Guid);
                }
            }

            foreach (var nodeId in hashSet)
            {
                var element = LoadElement(nodeId, version);
                if (element != null)
                {
                    children.Add(element);
                }
            }

            return children;
        }

        public IEnumerable<IPropertySet> LoadElementProperties(Guid id, DateTime version)
        {
            var ver = GetElementVersion(id, version);
            if (ver.HasValue)
            {
                return _versions[ver.Value].LoadElementProperties(id);
            }

            return Enumerable.Empty<IPropertySet>();
        }

        public IEnumerable<IMeshInstance> LoadElementMeshInstances(Guid id, DateTime version)
        {
            var ver = GetElementVersion(id, version);
            if (ver.HasValue)
            {
                return _versions[ver.Value].LoadElementMeshInstances(id);
            }

            return Enumerable.Empty<IMeshInstance>();
        }

        /// <summary>
        /// Ignores version limits and returns the definition from the newest version that has it.
        /// </summary>
        public IMeshDefinition LoadMeshDefinition(Guid id)
        {
            foreach (var version in _versions.Keys.OrderByDescending(v => v))
            {
                var definition = _versions[version].LoadMeshDefinition(id);
                if (definition != null)
                {
                    return definition;
                }
            }
            return null;
        }

        /// <summary>
        /// Versions are keyed by Created. New files are added first, and versions whose time is no
        /// longer listed are then disposed and removed. For example, current {t1, t2} and files
        /// {t2, t3} adds t3 and drops t1.
        /// </summary>
        public void Update(List<IDataFile> files)
        {
            var filesVersions = new HashSet<DateTime>(files.Select(f => f.Created));
            var deleteFilesVersion = _versions.Keys.Where(v => !filesVersions.Contains(v)).ToList();
            foreach (var file in files)
            {
                if (_versions.ContainsKey(file.Created))
                {
                    continue;
                }

                CreateVersion(file);
            }

            foreach (var version in deleteFilesVersion)
            {
                DeleteVersion(version);
            }
        }

        private void InitVersions(IEnumerable<IDataFile> files)
        {
            foreach (var file in files)
            {
                CreateVersion(file);
            }
        }

        private void CreateVersion(IDataFile file)
        {
            _versions.Add(file.Created, new ModelPartVersionStorage(_ifcAttributeFormatter, _fileProvider, _modelPartId, file));
        }

        private void DeleteVersion(DateTime version)
        {
            // Disposing the version storage releases its database usage before the entry is
            // dropped.
            _versions[version].Dispose();
            _versions.Remove(version);
        }

        /// <summary>
        /// Finds the newest version at or before the requested one that has the element, then
        /// checks the later versions up to the request for a deletion. For example, with v1, v2 and
        /// v3, an element in v2 and deleted in v3 gives null at v3 but v2 at v2.
        /// </summary>
        private DateTime? GetElementVersion(Guid id, DateTime version)
        {
            var containsElementVersions = GetLessOrEqualVersionsDescending(version);
            if (!containsElementVersions.Any())
            {
                return null;
            }

            foreach (var containsElementVersion in containsElementVersions)
            {
                if (_versions[containsElementVersion].HasElement(id))
                {
                    var greaterVersions = GetGreaterVersionsAscending(containsElementVersion).Where(v => v <= version);
                    foreach (var greaterVersion in greaterVersions)
                    {
                        if (_versions[greaterVersion].IsElementDeleted(id))
                        {
                            return null;
                        }
                    }
                    return containsElementVersion;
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

        /// <summary>
        /// Entries are disposed but left in the dictionary.
        /// </summary>
        public void Dispose()
        {
            foreach (var version in _versions.Values)
            {
                version.Dispose();
            }
        }
    }
}
