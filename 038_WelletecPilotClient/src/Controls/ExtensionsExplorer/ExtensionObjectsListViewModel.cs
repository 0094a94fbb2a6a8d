/*
 * Lists extension objects under the repository's extension root and lets users add or replace
 * extension packages taken from zip files. Creating a node of the type named Extension_folder uses
 * the base implementation. Any other type opens a file dialog, reads the extension info from the
 * chosen zip, and creates a child object that carries the name and info attributes and the zip as
 * its file, all in one modifier. Replacing edits the selected object the same way and calls
 * CreateSnapshot before AddFile. Reading the info throws PilotException at whichever step fails.
 */
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using System;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    internal class ExtensionObjectsListViewModel : ObjectsListViewModel, IExtensionsExplorerContextMenuModel
    {
        private readonly DelegateCommand<ObjectNodeViewModel> _replaceFileCommand;

        private static readonly string NO_CONFIG_SOURCE_MESSAGE = Resources.NoConfigSourceMessage;
        private static readonly string CANNOT_EXTRACT_EXTENSION_INFO = Resources.FailedToExtractExtensionInfoMessage;
        private static readonly string CANNOT_LOAD_MODULE = Resources.FailedToExtractExtensionMessage;

        /// <summary>
        /// Both the create and replace paths write these two attributes, so they must stay in step
        /// with each other.
        /// </summary>
        private const string EXTENSION_NAME_ATTRIBUTE = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299";
        private const string EXTENSION_ADDITIONAL_ATTRIBUTE = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5";

        public ExtensionObjectsListViewModel(
            IViewModelContext viewModelContext,
            ObjectsViewProperties viewProperties,
            INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        {
            // Replace is enabled only for a selected node whose access level includes Edit.
            _replaceFileCommand = new DelegateCommand<ObjectNodeViewModel>(ReplaceFile, CanReplaceFile);
        }

        protected override IObjectListToolbarFiller ToolbarFiller => null;
        public ICommand ReplaceFileCommand => _replaceFileCommand;

        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            // The root is always the extension root object, whatever root is passed in.
            return new RootNodeViewModel(context.GetRepository().GetObject(DObject.ExtensionRootId),
                _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties,
                null);
        }

        protected override ObjectsContextMenuBase GetContextMenu()
        {
            return new ExtensionsExplorerContextMenu(this, _extentions, _context);
        }

        protected override void CreateNode(CreateNodeCommandParameter parameter)
        {
            var nodeType = _context.GetRepository().GetType(parameter.TypeId);
            // Folders go through the base creation path, with no file dialog or zip parsing.
            if (nodeType.Name == "Extension_folder")
            {
                base.CreateNode(parameter);
                return;
            }

            var filePath = OpenFile();
            // A cancelled dialog returns null, and then nothing is created.
            if (filePath != null)
            {
                // The info is read before the modifier is built, so an invalid zip throws before
                // any object is created.
                var extensionInfo = GetExtensionInfo(filePath);

                var modifier = _context.GetRepository().NewModifier();
                // The object gets a new Guid and sits under the selected node. Its name and the
                // full info text are stored as attributes, and the zip is attached through the
                // file storage.
                modifier.CreateObject(Guid.NewGuid(), parameter.SelectedNode.StorageItem.Id, nodeType.Id)
                    .SetAttribute(EXTENSION_NAME_ATTRIBUTE, extensionInfo.Name)
                    .SetAttribute(EXTENSION_ADDITIONAL_ATTRIBUTE, extensionInfo.ToString())
                    .AddFile(new DocumentInfo(filePath), _context.GetFileStorage());
                modifier.Apply();
            }
        }

        protected bool CanShowSaveAndSendCommands()
        {
            return SelectedItem != null;
        }

        private string OpenFile()
        {
            var filter = $"{Resources.OpenDocumentSupportedTypes} (*.zip)|*.zip";
            var caption = Resources.OpenExistingFileDialogCaption;

            // Returns the first chosen path when the dialog result is true; false or null gives
            // null.
            return _dialogService.ShowOpenFileDialog(caption, filter, false, null, out var fileNames) == true
                ? fileNames[0]
                : null;
        }

        private bool CanReplaceFile(ObjectNodeViewModel selected)
        {
            return selected != null && selected.AccessLevel.HasFlag(AccessLevel.Edit);
        }

        private void ReplaceFile(ObjectNodeViewModel selected)
        {
            var filePath = OpenFile();
            if (filePath != null)
            {
                var extensionInfo = GetExtensionInfo(filePath);

                var modifier = _context.GetRepository().NewModifier();
                // Edits the existing object in place, so its Id stays the same while the
                // attributes and file are replaced.
                modifier.EditObject(selected.StorageItem.Id)
                    .SetAttribute(EXTENSION_NAME_ATTRIBUTE, extensionInfo.Name)
                    .SetAttribute(EXTENSION_ADDITIONAL_ATTRIBUTE, extensionInfo.ToString())
                    .CreateSnapshot(string.Empty)
                    .AddFile(new DocumentInfo(filePath), _context.GetFileStorage());
                modifier.Apply();
            }
        }

        private static ExtractedExtensionInfo GetExtensionInfo(string zipFilePath)
        {
            // The extractor is chosen from the zip's entry list, and the same call gives the path
            // of the config entry to read.
            var (extractor, configSourcePath) =
                ExtensionInfoExtractionFabrique.GetInfoExtractor(ZipExtensionHelper.GetFileEntries(zipFilePath));

            // A null extractor means no recognised config source was found in the archive.
            if (extractor == null)
                throw new PilotException(NO_CONFIG_SOURCE_MESSAGE);

            var configContent =
                ZipExtensionHelper.ExtractExtensionInfoFile(zipFilePath, configSourcePath);

            // Null content means the config entry could not be extracted from the zip.
            if (configContent == null)
                throw new PilotException(CANNOT_EXTRACT_EXTENSION_INFO);

            var (extensionInfo, err) = extractor.GetInfo(configContent, zipFilePath);
            // A null info object throws, using the extractor's own error text or, when that is
            // null, the generic load-failure message.
            return extensionInfo ?? throw new PilotException(err ?? CANNOT_LOAD_MODULE);
        }
    }
}
