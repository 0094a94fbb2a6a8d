/*
 * Adapts a BimUtils node to an SDK model element. The id is copied from the node at construction,
 * name and type read through to the node, and the version comes from the caller.
 */
using System;
using Welletec.Pilot.Bim.SDK;
using BimUtils = Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class ModelElement : IModelElement
    {
        private readonly BimUtils.INode _source;

        public ModelElement(BimUtils.INode source, DateTime version)
        {
            _source = source;
            Id = new ModelElementId(source.ModelPartInfo.Id, source.Guid);
            // The parent id keeps the node and reads it on each access instead of copying values.
            ParentId = new ParentModelElementId(source);
            Version = version;
        }

        public IModelElementId Id { get; }
        public IModelElementId ParentId { get; }
        public string Name => _source.Name;
        public string Type => _source.Type;
        public DateTime Version { get; }
    }
}
