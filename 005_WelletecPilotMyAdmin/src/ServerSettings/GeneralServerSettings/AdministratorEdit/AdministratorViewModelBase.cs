/*
 * Base for administrator edit view models. It requires a non-null server administrator, throwing
 * ArgumentNullException otherwise, and always hides the admin option.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings.AdministratorEdit
{
    internal abstract class AdministratorViewModelBase : PersonEditViewModelBase
    {
        protected readonly IServerAdministrator _serverAdministrator;

        protected AdministratorViewModelBase(IServerAdministrator serverAdministrator)
        {
            _serverAdministrator = serverAdministrator ?? throw new System.ArgumentNullException(nameof(serverAdministrator));
        }

        public override bool IsAdminOptionVisible => false;
    }
}
