/*
 * Reads one version of a model part from its database file and converts nodes, attributes and
 * meshes into SDK data types. Existence, deletion, root and child lookups use a cache that the
 * database reader builds on first use. Single nodes, attributes and meshes are read from the
 * reader on every call. The model part id given to the constructor is stamped on every mesh
 * instance, and Dispose releases the reader.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.DataProvider
{
    class ModelPartVersionStorage : IDisposable
    {
        private readonly Guid _modelPartId;
        private readonly IDataFile _file;
        private readonly ModelPartDatabaseReader _modelPartDatabaseReader;
        private readonly IIfcAttributeFormatter _ifcAttributeFormatter;
        /// <summary>
        /// Built once, by the first lookup that needs it, through GetCache. The default Lazy mode
        /// makes concurrent first calls share a single build.
        /// </summary>
        private readonly Lazy<ModelPartVersionStorageCache> _storageCache;

        public ModelPartVersionStorage(IIfcAttributeFormatter ifcAttributeFormatter, IDataFileProvider fileProvider, Guid modelPartId, IDataFile file)
        {
            _modelPartId = modelPartId;
            _file = file;
            _modelPartDatabaseReader = new ModelPartDatabaseReader(fileProvider, file);
            _ifcAttributeFormatter = ifcAttributeFormatter;
            _storageCache = new Lazy<ModelPartVersionStorageCache>(() => _modelPartDatabaseReader.GetCache());
        }

        /// <summary>
        /// The version is the file's creation time, not its modification time.
        /// </summary>
        public DateTime Version => _file.Created;

        public bool HasElement(Guid id) => _storageCache.Value.HasElement(id);

        public bool IsElementDeleted(Guid id) => _storageCache.Value.IsElementDeleted(id);

        public (Guid? parentId, IfcNode element) LoadRootElement()
        {
            // A root exists only when the cache has an entry under Guid.Empty. With no such entry
            // the result is a pair of nulls.
            var rootId = _storageCache.Value.GetRootElementId();
            if (rootId == null)
                return (null, null);
            return GetElement(rootId.Value);
        }

        /// <summary>
        /// Returns the reader's node sequence directly, bypassing the cache.
        /// </summary>
        public IEnumerable<(Guid? parentId, IfcNode element)> LoadElements() => _modelPartDatabaseReader.LoadNodes();

        public (Guid? parentId, IfcNode element) LoadElement(Guid id) => GetElement(id);

        public IEnumerable<IfcNode> LoadChildElements(Guid parentId)
        {
            // Child ids come from the cache. Any child whose node loads as null is skipped, so the
            // result can be shorter than the id list.
            var childIds = _storageCache.Value.GetChildElementsIds(parentId);
            var result = new List<IfcNode>();
            foreach (var childId in childIds)
            {
                var node = GetElement(childId);
                if (node.element != null)
                    result.Add(node.element);
            }
            return result;
        }

        public IEnumerable<IPropertySet> LoadElementProperties(Guid id)
        {
            // Null attribute data means no sets at all. In that case the common properties are not
            // added either.
            var propertySets = _modelPartDatabaseReader.LoadAttributes(id);
            var result = new List<IPropertySet>();
            if (propertySets == null)
                return result;
            var ifcElement = GetElement(id).Item2;
            // The element's common properties, when the element loads, are appended after its own
            // sets as one extra set.
            var commonAttributes = ifcElement?.CommonAttributes("Common_Properties");
            
            foreach (var attribute in propertySets)
            {
                var properties = new List<Data.Property>();
                foreach (var c in attribute.Properties)
                {
                    // Each unit code goes through the formatter. A null value holder gives a null
                    // Value rather than throwing.
                    properties.Add(new Data.Property(c.Name, _ifcAttributeFormatter.GetUnitString(c.Unit), c.Value?.Value));
                }
                result.Add(new Data.PropertySet(attribute.Name, properties, attribute.Type?.ToString()));
            }

            if (commonAttributes != null)
            {
                var properties = new List<Data.Property>();
                foreach (var c in commonAttributes.Properties)
                {
                    properties.Add(new Data.Property(c.Name, _ifcAttributeFormatter.GetUnitString(c.Unit), c.Value?.Value));
                }
                result.Add(new Data.PropertySet(commonAttributes.Name, properties, commonAttributes.Type?.ToString()));
            }
            return result;
        }

        public IEnumerable<IMeshInstance> LoadElementMeshInstances(Guid id)
        {
            
            // A missing node or missing mesh properties gives an empty list. Otherwise each
            // dictionary key is a mesh id with a list of placed uses of that mesh.
            var element = _modelPartDatabaseReader.LoadNode(id).node;
            var result = new List<IMeshInstance>();

            if (element?.MeshesProperties == null)
                return result;
            foreach (var keyValuePair in element.MeshesProperties)
            {
                foreach (var m in keyValuePair.Value)
                {
                    var p = m.MeshPlacement;
                    // The sixteen placement values go to the Matrix4x4 constructor in stored
                    // order, so the placement must hold at least sixteen values.
                    var placement = new Matrix4x4(p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8], p[9], p[10], p[11], p[12], p[13], p[14], p[15]);
                    // The colour is packed as ARGB in 32 bits, with alpha in the top byte. For
                    // example, 0x80FF2000 gives a=0x80, r=0xFF, g=0x20 and b=0x00.
                    var a = (byte)((m.MeshColor & 0xFF000000) >> 24);
                    var r = (byte)((m.MeshColor & 0x00FF0000) >> 16);
                    var g = (byte)((m.MeshColor & 0x0000FF00) >>  8);
                    var b = (byte)((m.MeshColor & 0x000000FF) >>  0);
                    var color = new Color(a, r, g, b);
                    // Each instance takes its mesh id from the dictionary key and its model part
                    // id from this storage.
                    result.Add(new Data.MeshInstance(keyValuePair.Key, _modelPartId, color, placement));
                }
            }
            return result;
        }

        public IMeshDefinition LoadMeshDefinition(Guid id)
        {
            // A mesh the reader can't find comes back as null rather than as an empty definition.
            var mesh = _modelPartDatabaseReader.LoadModelMesh(id);
            if (mesh == null)
                return null;
            return new Data.MeshDefinition(mesh);
        }

        private (Guid? parentId, IfcNode element) GetElement(Guid id)
            =>_modelPartDatabaseReader.LoadNode(id);

        public void Dispose()
        {
            // Only the reader is released, so any load made after this goes to a disposed reader.
            _modelPartDatabaseReader.Dispose();
        }
    }
}
