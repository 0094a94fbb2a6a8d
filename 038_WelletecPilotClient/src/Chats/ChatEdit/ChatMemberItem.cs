/*
 * Represents a chat member as an executor item with no behavior of its own; everything comes from
 * ExecutorItem through the base constructor.
 */
using Welletec.Pilot.ProjectionsRepository;
namespace Welletec.Pilot.Client.Chats.ChatEdit
{
    using ClientCore;
    using Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;

    public class ChatMemberItem : ExecutorItem
    {
        public ChatMemberItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int auditorPositionId) : base(repository, executorsManager, auditorPositionId)
        {
        }
    }
}
