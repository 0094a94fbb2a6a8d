/*
 * Object card autocomplete for task cards that adds a way to reload the responsible control.
 */
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;

namespace Welletec.Pilot.Client.ObjectCard.OrgUnits
{
    public interface ITaskObjectCardAutoComplete : IObjectCardAutoComplete
    {
        void ReloadResponsibleControl();
    }
}
