using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// The sharing settings dialog of the selected objects (documents, attachments, annotations).
    /// </summary>
    public class SharingSettingsViewModel : PropertyChangedBase, ITitleProvider
    {
        public SharingSettingsViewModel(IViewModelContext viewModelContext, IList<IObject> selectedObjects)
        {
            SelectedObjects = selectedObjects;
        }

        /// <summary>
        /// The objects whose sharing the dialog shows, in the order they were handed in.
        /// </summary>
        public IList<IObject> SelectedObjects { get; }

        public string Title => Resources.SharingSettingsDialogCaption;

        /// <summary>
        /// Shows the dialog of the objects: in a window of its own when standalone (the drive's
        /// commands, which look for that window again), else as a dialog of the client.
        /// </summary>
        public static void ShowSharingSettingsDialog(IViewModelContext viewModelContext, IList<IObject> objects, bool standalone, DialogOptions options)
        {
            var viewModel = new SharingSettingsViewModel(viewModelContext, objects);
            if (standalone)
                viewModelContext.DialogService.ShowStandaloneDialog(viewModel, options);
            else
                viewModelContext.DialogService.ShowDialog(viewModel, options);
        }
    }
}
