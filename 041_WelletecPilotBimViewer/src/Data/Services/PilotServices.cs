/*
 * Gathers the Pilot SDK services a component needs into one MEF-exported object. MEF builds it
 * through the importing constructor, supplying each service from the container's exports. The
 * services are then available as read-only properties, so consumers import a single IPilotServices
 * instead of fourteen separate parts.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.BimViewer.Data.Services
{
    /// <summary>
    /// Registered under the IPilotServices contract, so imports of that interface receive this
    /// class.
    /// </summary>
    [Export(typeof(IPilotServices))]
    public class PilotServices : IPilotServices
    {
        /// <summary>
        /// MEF must find an export for every parameter. Otherwise composition of this part fails.
        /// </summary>
        [ImportingConstructor]
        public PilotServices(
            ITabServiceProvider tabServiceProvider,
            IPilotDialogService pilotDialogService,
            IEventAggregator eventAggregator,
            IObjectsRepository repository,
            IObjectModifier modifier,
            IChatControlsProvider chatControlsProvider,
            IClientInfo clientInfo,
            IPilotServiceProvider serviceProvider,
            IFileProvider fileProvider,
            ITransitionManager transitionManager,
            IObjectCardControlProvider objectCardControlProvider, 
            IPersonalSettings personalSettings, 
            IAttributeFormatParser attributeFormatParser, 
            ISearchService searchService )
        {
            TabServiceProvider = tabServiceProvider;
            PilotDialogService = pilotDialogService;
            EventAggregator = eventAggregator;
            Repository = repository;
            Modifier = modifier;
            ChatControlsProvider = chatControlsProvider;
            ClientInfo = clientInfo;
            ServiceProvider = serviceProvider;
            FileProvider = fileProvider;
            TransitionManager = transitionManager;
            ObjectCardControlProvider = objectCardControlProvider;
            PersonalSettings = personalSettings;
            AttributeFormatParser = attributeFormatParser;
            SearchService = searchService;
        }

        /// <summary>
        /// Getter-only properties set once in the constructor, so the set of services stays fixed
        /// for the object's lifetime.
        /// </summary>
        public ITabServiceProvider TabServiceProvider { get; }
        public IPilotDialogService PilotDialogService { get; }
        public IEventAggregator EventAggregator { get; }
        public IObjectsRepository Repository { get; }
        public IObjectModifier Modifier { get; }
        public IChatControlsProvider ChatControlsProvider { get; }
        public IClientInfo ClientInfo { get; }
        public IPilotServiceProvider ServiceProvider { get; }
        public IFileProvider FileProvider { get; }
        public ITransitionManager TransitionManager { get; }
        public IObjectCardControlProvider ObjectCardControlProvider { get; }
        public IPersonalSettings PersonalSettings { get; }
        public IAttributeFormatParser AttributeFormatParser { get; }
        public ISearchService SearchService { get; }
    }
}
