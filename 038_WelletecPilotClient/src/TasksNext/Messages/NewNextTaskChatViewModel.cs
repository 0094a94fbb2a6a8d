/*
 * Prepares a new group chat for a single task. CreateTempChatInfo builds an unsaved chat titled
 * after the task and related to it, and LoadMembers fills its member list from the task's
 * assignments. The current user is added first as admin, then each person holding a position on
 * the task, skipping unknown persons and anyone already listed. Task responsibles are promoted to
 * admin.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    class NewNextTaskChatViewModel : NewObjectChatViewModel
    {
        public NewNextTaskChatViewModel(IViewModelContext viewModelContext, INObject sourceTask, IChatCreateInteraction chatCreateInteraction, IBatchMessageLoader messageLoader)
            : base(viewModelContext, sourceTask, chatCreateInteraction, messageLoader, ChatKind.Group)
        {
        }

        protected override void LoadMembers(IViewModelContext viewModelContext, INObject sourceObject, INChatInfo info)
        {
            var members = new List<INChatMember>();

            // The task projection is initialised from the already loaded source object so that its
            // org units and responsibles can be read.
            var pTask = new PNextTask(sourceObject.Id, _repository, viewModelContext.DialogService.UiThreadDispatcher);
            pTask.Init(sourceObject, DataState.Loaded);

            var currentMember = GetCurrentMember(info);
            // Because the current user is added first, the duplicate check later drops them if
            // they are also a performer, and their admin flag is kept.
            members.Add(currentMember);

            // Only org units of kind Position are considered. Example: current user 5, positions
            // held by 7 and 7, responsible 7 gives members 5 (admin) and 7 (admin).
            var performersOrgUnits = pTask.AllOrgUnitsPositions.Where(p => p.Kind == OrgUnitKind.Position);
            foreach (var orgUnit in performersOrgUnits)
            {
                var member = GetMember(info, orgUnit.Person);
                if (member == null || member.IsEntersInto(members))
                {
                    continue;
                }

                members.Add(member);

                // Responsible persons get admin rights; other performers are ordinary members.
                if (pTask.Responsible.Select(x => x.Id).Contains(member.PersonId))
                {
                    member.IsAdmin = true;
                }
            }

            ChatInfoViewModel.LoadMembers(members);
        }

        private INChatMember GetCurrentMember(INChatInfo info)
        {
            var currentPerson = _repository.CurrentPerson();
            return new DChatMember { PersonId = currentPerson.Id, ChatId = info.Chat.Id, IsAdmin = true };
        }

        private DChatMember GetMember(INChatInfo info, int personId)
        {
            // A person unknown to the repository yields null, which the caller skips.
            if (_repository.GetPerson(personId) == DPerson.Null)
            {
                return null;
            }

            return new DChatMember { PersonId = personId, ChatId = info.Chat.Id, IsAdmin = false };
        }

        protected override INChatInfo CreateTempChatInfo(INObject source, ChatKind chatKind)
        {
            var type = _repository.GetType(source.TypeId);
            var name = source.GetTitle(type);
            // The chat id comes from GetNewChatId, the creator is the current user and the
            // creation time is taken in UTC.
            var chat = new DChat
            {
                Id = GetNewChatId(chatKind),
                Type = chatKind,
                Name = name,
                CreatorId = _repository.CurrentPerson().Id,
                CreationDateUtc = DateTime.UtcNow
            };
            var res = new DChatInfo
            {
                Chat = chat,
                Relations = new List<DChatRelation> { new DChatRelation { ObjectId = source.Id, Type = ChatRelationType.Relation } }
            };
            return res;
        }
    }
}
