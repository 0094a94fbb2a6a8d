namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.Client.Common;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Theme.Tools;

    /// <summary>
    /// Side panel of a chat as tabs, in the order of the chat view's tab control: message search,
    /// members, then attachments, links and description. SelectedTabIndex picks the shown tab.
    /// </summary>
    public class ChatTabsViewModel : ChatInfoViewModel
    {
        private List<ICompactTabItem> _chatInfoTabs;

        public ChatTabsViewModel(IViewModelContext viewModelContext, INChatInfo chatInfo, Action<Guid> scrollTo)
            : base(viewModelContext, chatInfo, scrollTo)
        {
        }

        /// <summary>
        /// Built on first use, so the search and members view models are created only when the tabs
        /// are asked for.
        /// </summary>
        public IList<ICompactTabItem> ChatInfoTabs => _chatInfoTabs ?? (_chatInfoTabs = new List<ICompactTabItem>
        {
            MessageSearchViewModel,
            ChatMembersViewModel,
            ChatAttachmentsViewModel,
            _chatUrlsViewModel,
            DescriptionViewModel
        });
    }
}
