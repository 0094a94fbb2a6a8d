using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    /// <summary>
    /// Extends the object card autocomplete contract with a request to reload the responsible
    /// control.
    /// </summary>
    public interface ITaskObjectCardAutoComplete : IObjectCardAutoComplete
    {
        void ReloadResponsibleControl();
    }
}
