using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ProjectionsRepository;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public partial class ProjectImporter
    {
        /// <summary>
        /// The parent the package names for its project (the project node's ParentId), when that
        /// object stands and is open to the user; null otherwise.
        /// </summary>
        private IObject GetProjectParent(XmlNode projectNode, IEnumerable<IObject> objects)
        {
            if (!Guid.TryParse(projectNode.TryToGetAttribute(AttributeNamesXml.ParentId), out var parentId) || parentId == Guid.Empty)
                return null;

            var parent = objects.FirstOrDefault(o => o.Id == parentId) ?? _repository.GetObject(parentId);
            if (parent == null || parent.DataState != DataState.Loaded || parent.IsDeleted || AccessCalculator.IsForbidden(parent.Source))
                return null;

            return parent;
        }
    }
}
