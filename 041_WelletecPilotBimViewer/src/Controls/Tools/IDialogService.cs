/*
 * Declares the viewer's user-facing services as one contract. It covers dialogs that return chosen
 * repository objects, files or folders, confirmations and messages, screenshots and element
 * navigation. It also hands out the UI-thread dispatcher, operation timers and settings serializer
 * that view models need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Drawing;
using System.IO;
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Dialogs;
using Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Options;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Win32;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    /// <summary>
    /// The viewer's dialogs, file and folder choices, messages and its UI thread (DialogService).
    /// </summary>
    public interface IDialogService
    {
        IContextThreadDispatcher Dispatcher { get; }
        IOperationTimer NewTimer(TimeSpan interval);
        IPilotDialogService PilotDialogService { get; }
        ISettingsSerializer SettingsSerializer { get; }
        void ShowViewerSettings(IRenderSettingsManager renderSettingsManager, int selectedTabIndex);
        List<IDataObject> ShowOpenProjectDialog(IEnumerable<int> objectTypeIds, string caption, string okButtonCaption);
        List<IDataObject> ShowDocumentsSelectorDialog(string caption, string okButtonCaption);
        /// <summary>
        /// This overload also takes a root Guid for the selector, besides the caption and button
        /// text.
        /// </summary>
        List<IDataObject> ShowDocumentsSelectorDialog(string caption, string okButtonCaption, Guid root);
        void MakeScreenShot(Func<int, int, Bitmap> makeScreenShotDelegate);
        void ShowVersionCompareDialog(ObjectsVersionsViewModelBase content, IComparer comparer);
        List<IDataObject> ShowSearchSetSelectionDialog(IObjectsRepository repository, Guid dataObject);
        /// <summary>
        /// Uses the try pattern: the bool reports whether a file name was chosen, and filename
        /// carries it out.
        /// </summary>
        bool SaveFileRequest(string filter, out string filename);
        /// <summary>
        /// The nullable result leaves room for a third outcome besides yes and no. Callers must
        /// handle null as well as true and false.
        /// </summary>
        bool? AskDeleteConfirmation(string message, string title = null);
        void ShowElement(Guid elementId);
        /// <summary>
        /// This overload passes extra string parameters along with the element id.
        /// </summary>
        void ShowElement(Guid elementId, Dictionary<string, string> parameters);
        void ShowInfo(string message, string title);
        List<string> ShowSelectSourceFileDialog(IObjectsRepository repository, string title, bool allowMultiSelect, string settingsSerializationId, string initialDirectory, string filter = null);
        string ShowSelectSourceFolderDialog(IObjectsRepository repository, string title, string settingsSerializationId, string initialDirectory);
        void ShowEditCompareAppearanceDialog(EditCompareAppearanceDialogViewModel viewModel, string title);
        /// <summary>
        /// Like AskDeleteConfirmation, it returns a nullable bool, and the chosen folder comes back
        /// through the out parameter.
        /// </summary>
        bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory);
    }
}
