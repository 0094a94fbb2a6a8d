using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public partial class ProjectImporter
    {
        /// <summary>
        /// The parent for a project that does not stand on the server: the package's parent
        /// (the project node's ParentId) when it stands and takes the project, else the one object
        /// the user picks in the objects explorer (checked by CanImportIn); null when none is picked.
        /// </summary>
        private IObject GetProjectParent(XmlNode projectNode, IEnumerable<IObject> objects)
        {
            var projectType = new ImportTypesHelper(_context, _dialogService.UiThreadDispatcher).GetNType(projectNode);

            if (Guid.TryParse(projectNode.TryToGetAttribute(AttributeNamesXml.ParentId), out var parentId) && parentId != Guid.Empty)
            {
                var parent = objects.FirstOrDefault(o => o.Id == parentId) ?? _repository.GetObject(parentId);
                if (parent != null && parent.DataState == DataState.Loaded && !parent.IsDeleted && !AccessCalculator.IsForbidden(parent.Source)
                    && CanImportIn(projectType, new[] { parent }).Result.Item1)
                    return parent;
            }

            var options = new DialogOptions(Resources.ImportingProject, Resources.SelectString, false);
            var selected = _dialogService.ShowObjectsExplorerDialog(x => CanImportIn(projectType, x), Resources.SelectString, options, true)
                .FirstOrDefault() as IObjectNodeViewModel;
            return selected?.StorageItem;
        }
    }
}
