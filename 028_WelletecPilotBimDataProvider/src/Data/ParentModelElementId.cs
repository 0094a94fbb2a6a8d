/*
 * Gives a node's parent as an element id. It reads the parent guid and the model part id from the
 * node on every access instead of copying them.
 */
using System;
using Welletec.Pilot.Bim.SDK;
using BimUtils = Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class ParentModelElementId : IModelElementId
    {
        private readonly BimUtils.INode _source;

        public ParentModelElementId(BimUtils.INode source)
        {
            _source = source;
        }

        public Guid ElementId => _source.ParentGuid;
        public Guid ModelPartId => _source.ModelPartInfo.Id;
    }
}
