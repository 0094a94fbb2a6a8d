using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    /// <summary>
    /// The auto-fill of a task card, which can also rebuild its responsible field, for instance
    /// after the executor changed.
    /// </summary>
    public interface ITaskObjectCardAutoFill : IObjectCardAutoFill
    {
        void ReloadResponsibleControl(int[] initValue);
    }
}
