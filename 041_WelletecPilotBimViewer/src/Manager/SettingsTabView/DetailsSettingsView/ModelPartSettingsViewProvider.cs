/*
 * Supplies the settings details panel for one selected coordination model, model part or model
 * part folder. The importing constructor stores the repository, modifier and security services. It
 * wraps the dialog service with a settings serializer and the tab provider, and builds the list of
 * types the panel applies to. GetDetailsView then builds a new SettingsViewModel for each call,
 * fetching the server settings proxy each time, and binds it to a new SettingsView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Automation;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView.DetailsSettingsView
{
    /// <summary>
    /// Exported through MEF, so the host receives this provider as an
    /// IDocumentsExplorerDetailsViewProvider and supplies the constructor's services by import.
    /// </summary>
    [Export(typeof(IDocumentsExplorerDetailsViewProvider))]
    public class ModelPartSettingsViewProvider : IDocumentsExplorerDetailsViewProvider
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IDialogService _dialogService;
        private readonly ISecurityService _securityService;

        [ImportingConstructor]
        public ModelPartSettingsViewProvider(IObjectsRepository repository, IObjectModifier modifier, IPilotDialogService pilotDialogService, ITabServiceProvider tabServiceProvider, ISecurityService securityService)
        {
            _repository = repository;
            _modifier = modifier;

            _securityService = securityService;
            var notificationSerializer = new SettingsSerializer();
            _dialogService = new DialogService(pilotDialogService, notificationSerializer, tabServiceProvider);

            // Types holds the coordination model type, then every type named by
            // BimSystemTypeNames.AllModelParts, then the model part folder type.
            Types = new List<IType>
            {
                repository.GetType("bim_coordinationModel")
            };
            Types.AddRange(repository.GetTypesByNames(BimSystemTypeNames.AllModelParts()));
            Types.Add(repository.GetType("bim_modelPartFolder"));
        }

        public System.Windows.FrameworkElement GetDetailsView(ObjectsViewContext context)
        {
            // An empty selection or a multi-selection returns null, so a panel is built only when
            // exactly one object is selected.
            if (context.SelectedObjects.Count() != 1)
                return null;

            var selectedObject = context.SelectedObjects.First();
            // When Shortcuts is null the id becomes Guid.Empty, which SettingsViewModel treats as
            // no shortcut and then uses the target object itself.
            var shortcutId = context.Shortcuts?.First()?.Id ?? Guid.Empty;
            var serverSettingsProvider = _repository.GetServerCommandProxy<IBimSettingsProvider>(Constants.BimServerName);

            // The selected object's id and type go to the view model, which uses them to load the
            // header and the mesh and converter sections for that object.
            var dataContext = new SettingsViewModel(_repository, _dialogService, _securityService, serverSettingsProvider, _modifier, selectedObject.Id, shortcutId, selectedObject.Type);
            var settingsView = new SettingsView {DataContext = dataContext};
            // The fixed automation id lets UI automation locate this panel.
            settingsView.SetValue(AutomationProperties.AutomationIdProperty, "AUIDBimModelSettingsView");
            return settingsView;
        }

        public List<IType> Types { get; }
    }
}
