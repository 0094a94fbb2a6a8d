using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Base of the person editors (PersonEditView): whether the editor offers the administrator
    /// option; an editor of administrators hides it.
    /// </summary>
    internal abstract class PersonEditViewModelBase : PropertyChangedBase
    {
        public virtual bool IsAdminOptionVisible => true;
    }
}
