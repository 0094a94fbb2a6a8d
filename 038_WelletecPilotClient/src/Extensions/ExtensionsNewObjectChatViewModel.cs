/*
 * Builds the starting member list for a new chat about an object, on top of the base new-chat view
 * model. After the base constructor runs, it adds the current person as admin, then the object's
 * creator, then extra person ids from the options, and passes the list to the chat info view
 * model.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ExtensionsNewObjectChatViewModel : NewObjectChatViewModel
    {
        public ExtensionsNewObjectChatViewModel(IViewModelContext viewModelContext, INObject source, IChatCreateInteraction chatCreateInteraction, ChatControlsOptions options)
        : base(viewModelContext, source, chatCreateInteraction)
        {
            // Runs after the base constructor, so the inherited context and chat info it reads are
            // already in place.
            AddOptionMembers(source, options);
        }

        private void AddOptionMembers(INObject sourceObject, ChatControlsOptions options)
        {
            var currentPerson = _viewModelContext.Context.GetRepository().CurrentPerson();
            var members = new List<INChatMember>();
            var cMember = new DChatMember
            {
                PersonId = currentPerson.Id,
                IsAdmin = true,
                ChatId = _chatInfo.Chat.Id
            };
            members.Add(cMember);

            // Skips the creator when the creator is the current person, so that person appears
            // once, as admin.
            if (currentPerson.Id != sourceObject.CreatorId)
            {
                var sMember = new DChatMember
                {
                    PersonId = sourceObject.CreatorId,
                    ChatId = _chatInfo.Chat.Id
                };
                members.Add(sMember);
            }

            foreach (var virtualChatMember in options.VirtualChatMembers)
            {
                // Ids equal to the creator or the current person are skipped because those two
                // were already added above.
                if (virtualChatMember != sourceObject.CreatorId && virtualChatMember != currentPerson.Id)
                {
                    var vMember = new DChatMember
                    {
                        PersonId = virtualChatMember,
                        ChatId = _chatInfo.Chat.Id
                    };
                    members.Add(vMember);
                }
            }

            ChatInfoViewModel.LoadMembers(members);
        }
    }
}
