/*
 * Shows the chats tied to one object as a linked tab. The base chat view model is set up for
 * object-related chats with an info panel, and this class adds a resource title and a fixed tab
 * id.
 */
using System;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedChatsView
{
    internal class LinkedChatsViewModel : ObjectChatsViewModel, ILinkedTab
    {
        private Guid _tabId;

        public LinkedChatsViewModel(INObject source, IViewModelContext viewModelContext)
            : base(source, viewModelContext, ChatViewDisplayType.ShowInfoPanel, ChatKind.ObjectRelated)
        {
            // The id is fixed for the class, so every instance reports the same TabId.
            _tabId = Guid.Parse("a0817eb7-2d9f-4ea7-88db-4414ae301c51");
        }

        public string Title => Resources.Chat;
        public Guid TabId => _tabId;
    }
}
