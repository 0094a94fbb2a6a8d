/*
 * Groups SDK services behind one interface: tabs, dialogs, events, the object repository and
 * modifier, chat, client info, the service provider, files, transitions, object cards, personal
 * settings, attribute format parsing and search.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.BimViewer.Data.Services {
    public interface IPilotServices {
        ITabServiceProvider TabServiceProvider { get; }
        IPilotDialogService PilotDialogService { get; }
        IEventAggregator EventAggregator { get; }
        IObjectsRepository Repository { get; }
        IObjectModifier Modifier { get; }
        IChatControlsProvider ChatControlsProvider { get; }
        IClientInfo ClientInfo { get; }
        IPilotServiceProvider ServiceProvider { get; }
        IFileProvider FileProvider { get; }
        ITransitionManager TransitionManager { get; }
        IObjectCardControlProvider ObjectCardControlProvider { get; }
        IPersonalSettings PersonalSettings { get; }

        IAttributeFormatParser AttributeFormatParser { get; }
        ISearchService SearchService { get; }
    }
}
