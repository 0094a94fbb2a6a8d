/*
 * Combines IExtensionsService and IDataInitializeService with a Load/Unload lifecycle, listener
 * subscription per payload type and an ExtensionLoading event. Load receives all of its
 * collaborators as arguments in a single call, from the context wrapper and tabs service through
 * to the calendar observer and the report extension.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using IClientDialogsService = Welletec.Pilot.Client.Services.IClientDialogsService;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionsObserver : IExtensionsService, IDataInitializeService
    {
        /// <summary>
        /// IClientDialogsService here is the alias bound to the Services namespace.
        /// SDK.Reports.IReportExtension2 is a qualified name that is resolved through the enclosing
        /// namespaces rather than through a using directive.
        /// </summary>
        void Load(IContextWrapper context, ITabsService tabsService, ICommand restartClientCommand, IClientDialogsService clientDialogsService,
            IPilotStorage storage, IApplicationSettingsProvider applicationSettingsProvider, IDocumentMergerTab documentMergerTab, IXpsViewerTab xpsViewerTab, IExtensionCommandsService extensionCommandsService, 
            ICommandsController commandsController, IPathInfoProvider pathInfoProvider, IViewModelContext viewModelContext, IDocumentExplorerTab documentExplorerTab, ICalendarObserver calendarObserver,
            SDK.Reports.IReportExtension2 reportExtension);

        void Unload();
        /// <summary>
        /// Generic in the listener's payload type, so a listener handling two payload types needs
        /// one Subscribe call for each, and one matching Unsubscribe call for each.
        /// </summary>
        void Subscribe<T>(IListener<T> listener);
        void Unsubscribe<T>(IListener<T> listener);
        event EventHandler<ExtensionLoadingEventArgs> ExtensionLoading;
    }
}
