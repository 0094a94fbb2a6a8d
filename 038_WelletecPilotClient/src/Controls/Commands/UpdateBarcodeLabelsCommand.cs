/*
 * A menu command that refreshes the barcode and text labels in the XPS files of the selected
 * versionable objects. Execute takes the storage items of the current selection and hands them,
 * with a new repository modifier, to a label updater. It awaits the updater and then applies the
 * modifier if anything changed. CanExecute enables the command only when every selected node has
 * an XPS file and some label configuration. HasBarcodeLabelsConfiguration finds that configuration
 * either in the XPS label settings for the node's type or in files attached to the node under
 * fixed names.
 */
using Welletec.Pilot.Client.Xps.Labels;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.XpsRender.Extensions;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using ClientResources = Welletec.Pilot.Client.Properties.Resources;

namespace Welletec.Pilot.Client.Controls.Commands
{
    internal class UpdateBarcodeLabelsCommand : SimpleCommand
    {
        public UpdateBarcodeLabelsCommand(IContext context, Func<IEnumerable<IVersionableObjectNodeViewModel>> selected, IDialogService dialogService)
        {
            _context = context;
            _selected = selected;
            _dialogService = dialogService;
            Caption = ClientResources.UpdateTextBlocks;
        }

        /// <summary>
        /// Because this is async void, the caller regains control at the first await. The modifier
        /// is applied only after the update finishes.
        /// </summary>
        public override async void Execute()
        {
            var repository = _context.GetRepository();
            var objects = _selected().Select(x => x.StorageItem).ToList();
            var modifier = repository.NewModifier();
            var labelUpdater = new PilotBarcodeLabelsUpdater(objects, repository, _context, _dialogService, new ExceptionInvoker(), modifier);
            await labelUpdater.UpdateAsync();
            if (modifier.AnyChanges())
                modifier.Apply();
        }

        public override bool CanExecute()
        {
            // All returns true on an empty sequence, so an empty selection enables the command.
            return _selected().All(s => s.CurrentFiles.GetXpsFile() != null && HasBarcodeLabelsConfiguration(s));
        }

        public static bool HasBarcodeLabelsConfiguration(INodeViewModel selectedItem)
        {
            // Nodes that are not object nodes have no type or files to inspect and count as
            // unconfigured.
            var node = selectedItem as IObjectNodeViewModel;
            if (node == null)
            {
                return false;
            }
            var labelsConfig = XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(node.Type);
            if (labelsConfig.HasTextLabels || labelsConfig.HasBarcode)
            {
                return true;
            }
            // This is the fallback when the type settings have neither kind of label.
            // string.Equals is ordinal and case-sensitive, so names must match exactly.
            var textLabelsFile = node.Files.FirstOrDefault(f => f.Name.Equals("PilotTextLabels"));
            var barcodeFile = node.Files.FirstOrDefault(f => f.Name.Equals("PilotBarcode"));
            if (textLabelsFile != null || barcodeFile != null)
            {
                return true;
            }
            return false;
        }

        private readonly IContext _context;
        private readonly Func<IEnumerable<IVersionableObjectNodeViewModel>> _selected;
        private readonly IDialogService _dialogService;
    }
}
