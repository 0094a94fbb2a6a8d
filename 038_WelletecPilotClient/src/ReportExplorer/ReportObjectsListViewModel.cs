/*
 * Adds report handling to the generic object list. A custom root node is built, and a template
 * file path is injected when a report is created. A command lets users add report files from disk:
 * it shows a multi-file dialog, then creates one report object per file under the current parent,
 * and commits them in a single modifier.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme;
using Welletec.Pilot.SDK.Reports;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.ReportExplorer
{
    class ReportObjectsListViewModel : ObjectsListViewModel, IReportExplorerContextMenuModel, ITaskTemplateViewModel
    {
        /// <summary>
        /// Matched against repository type and attribute names by string, so these must equal the
        /// names stored in the repository exactly.
        /// </summary>
        private const string ReportTypeName = "Report_6088AF81-061E-456E-9225-CF65B7B25368";
        private const string ReportNameAttrName = "Report_name_D745D627-E7CD-4E3A-B30E-F9EDC1A09D77";
        private const string ReportSourceTypeNamesAttrName = "Report_source_types_names_76e09b65-9785-40cc-986e-b35cd6c3a4fe";

        private readonly DelegateCommand _openReportFileCommand;
        /// <summary>
        /// A new filler is created on each access. The filler holds no state, so this only costs an
        /// allocation.
        /// </summary>
        protected override IObjectListToolbarFiller ToolbarFiller => new ReportObjectListToolbarFiller();

        public ReportObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        {
            // No can-execute delegate is given, so Prism's DelegateCommand always reports the
            // command as executable.
            _openReportFileCommand = new DelegateCommand(OpenReportFile);
        }

        public ICommand OpenReportFileCommand => _openReportFileCommand;

        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            // The root argument is ignored. The tree always starts at the repository object with
            // id DObject.ReportRootId.
            return new RootNodeViewModel(context.GetRepository().GetObject(DObject.ReportRootId), _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, null);
        }
        protected override ObjectsContextMenuBase GetContextMenu() => new ReportExplorerContextMenu(this, _extentions, _context);

        protected override void CreateNode(CreateNodeCommandParameter parameter)
        {
            // Only report types get their Filename set to the template path before the base
            // creates the node. Other types pass through unchanged.
            if (_context.GetRepository().GetType(parameter.TypeId).Name == ReportTypeName)
                parameter.Filename = _viewModelContext.ReportExtension.GetReportTemplateFilePath();
            base.CreateNode(parameter);
        }

        protected void BuildExtensionObjectsContextMenu(IContextMenuBuilder contextMenu)
        {
            
        }

        /// <summary>
        /// Always returns false. Report files are added through OpenReportFileCommand instead.
        /// </summary>
        protected override bool CanOpenFile()
        {
            return false;
        }

        private void OpenReportFile()
        {
            var filesToAdd = OpenFile();
            if (filesToAdd == null)
                return;

            // The parent id for the new objects comes from the current node, which must be an
            // object node. Otherwise nothing is created.
            if (!(CurrentParent is ObjectNodeViewModel parentNode)) return;

            var type = _context.GetRepository().GetType(ReportTypeName);
            var modifier = _context.GetRepository().NewModifier();
            // All objects are queued on one modifier, so the Apply call below commits every file
            // in a single step.
            foreach (var file in filesToAdd)
            {
                // For example, a file path ending in "Sales.xml" gives the report name "Sales".
                var name = Pri.LongPath.Path.GetFileNameWithoutExtension(file);
                var restoredHierarchy = _viewModelContext.ReportExtension.RestoreReportSourceTypeNames(file);
                var builder = modifier.CreateObject(System.Guid.NewGuid(), parentNode.Id, type.Id);
                    builder.SetAttribute(ReportNameAttrName, name)
                    .AddFile(new DocumentInfo(file), _context.GetFileStorage());

                // The source-type attribute is written only when the extension recovered a
                // non-empty value from the file.
                if (!string.IsNullOrEmpty(restoredHierarchy))
                {
                    builder.SetAttribute(ReportSourceTypeNamesAttrName, restoredHierarchy);
                }
            }
            modifier.Apply();
        }

        private IEnumerable<string> OpenFile()
        {
            var reportFilter = _viewModelContext.ReportExtension.GetSupportedFileOpenDialogFilters();
            // Each filter entry becomes one segment of the dialog filter string. For example,
            // "A|*.a" and "B|*.b" join to "A|*.a|B|*.b".
            var customFilter = string.Join("|", reportFilter);
            var title = Properties.Resources.AddReportFromDiskCommandCaption;
            // The dialog returns a nullable bool, and a null result is treated like cancel. Either
            // case returns null, which OpenReportFile checks for.
            if (!(_dialogService.ShowOpenFileDialog(title, customFilter, true, null, out List<string> fileNames) ?? false))
                return null;
            return fileNames;
        }
    }
}
