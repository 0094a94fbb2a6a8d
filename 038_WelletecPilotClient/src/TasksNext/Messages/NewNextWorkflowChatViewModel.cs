/*
 * Prepares a new group chat for a workflow and takes its members from the workflow's node in the
 * task tree, not from the source object. The constructor resolves the workflow's stage type and
 * the task types allowed inside a stage. LoadWorkflowMembers then adds the current user as admin.
 * GetMembers collects the performers of non-revoked stage tasks as ordinary members, and
 * duplicates are removed by PersonId.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    class NewNextWorkflowChatViewModel : NewObjectChatViewModel
    {
        public NewNextWorkflowChatViewModel(
            INType workflowType,
            INextTaskTreeNode node,
            IViewModelContext viewModelContext,
            INObject source,
            IChatCreateInteraction chatCreateInteraction,
            IBatchMessageLoader messageLoader)
            : base(viewModelContext, source, chatCreateInteraction, messageLoader, ChatKind.Group)
        {
            // Members are loaded here because the workflow type and the tree node exist only as
            // constructor arguments.
            ITaskTypesService typesService = viewModelContext.Context.TaskTypesService;
            INType stageType = typesService.GetStageType(workflowType);
            IEnumerable<INType> stageTaskTypes = typesService.GetStageTaskTypes(stageType);

            LoadWorkflowMembers(node, _chatInfo, stageTaskTypes.ToList(), stageType);
        }

        /// <summary>
        /// Empty: for a workflow chat the member list is filled by LoadWorkflowMembers instead.
        /// </summary>
        protected override void LoadMembers(IViewModelContext viewModelContext, INObject sourceTask, INChatInfo info)
        {

        }

        private void LoadWorkflowMembers(INextTaskTreeNode node, INChatInfo info, List<INType> simpleTaskTypes, INType stageType)
        {
            // With no node, or a node without children, no members are loaded at all, not even the
            // current user.
            if (node == null)
            {
                return;
            }

            var members = new List<INChatMember>();

            // Every child must be a NextTaskTreeNode, since Cast throws on any other node type.
            var childrenTasksNodes = node.Children.Cast<NextTaskTreeNode>().ToList();

            if (!childrenTasksNodes.Any())
            {
                return;
            }
            
            var currentMember = GetCurrentMember(info);
            members.Add(currentMember);

            // GetMembers can return the same person several times, once per assignment, and the
            // IsEntersInto check keeps the first. Example: person 7 on tasks in two stages is
            // added once.
            var workflowTasksMembers = GetMembers(info, childrenTasksNodes, simpleTaskTypes, stageType);

            foreach (var workflowTasksMember in workflowTasksMembers)
            {
                if (workflowTasksMember == null || workflowTasksMember.IsEntersInto(members))
                {
                    continue;
                }

                members.Add(workflowTasksMember);
            }

            ChatInfoViewModel.LoadMembers(members);
        }

        private INChatMember GetCurrentMember(INChatInfo info)
        {
            var currentPerson = _repository.CurrentPerson();
            return new DChatMember { PersonId = currentPerson.Id, ChatId = info.Chat.Id, IsAdmin = true };
        }

        private IEnumerable<INChatMember> GetMembers(INChatInfo info, IEnumerable<NextTaskTreeNode> nodeChildren, List<INType> simpleTaskTypes, INType stageType)
        {
            List<DChatMember> workflowMembers = new List<DChatMember>();

            foreach (NextTaskTreeNode ntn in nodeChildren)
            {
                // Only stage nodes among the direct children are searched, and only one level
                // below them; tasks at other depths are ignored.
                if (ntn.StorageItem.Source.TypeId == stageType.Id)
                {
                    foreach (var stageChild in ntn.Children)
                    {
                        var stageChildNode = stageChild as NextTaskNode;
                        if (stageChildNode != null)
                        {
                            var executorSource = stageChildNode.StorageItem.Source;
                            // A task counts when its type is one of the stage's task types and it
                            // has not been revoked.
                            if (simpleTaskTypes.Exists(t => t.Id == executorSource.TypeId) &&
                                stageChildNode.UserState.Id != SystemStates.TASK_REVOKED_STATE_ID)
                            {
                                foreach (var unit in stageChildNode.StorageItem.Source.GetAllOrgUnits(_repository))
                                {
                                    // Org units whose Person is -1 are skipped; every other one
                                    // adds its person as a non-admin member.
                                    if (unit.Person != -1)
                                    {
                                        var workflowMember = new DChatMember
                                        {
                                            PersonId = unit.Person,
                                            ChatId = info.Chat.Id,
                                            IsAdmin = false
                                        };
                                        workflowMembers.Add(workflowMember);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return workflowMembers;
        }
    }
}
