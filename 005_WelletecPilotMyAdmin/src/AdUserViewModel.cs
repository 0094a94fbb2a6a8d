using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A directory user as the AD import lists it: login, display name and organisational units.
    /// </summary>
    internal class AdUserViewModel : UserViewModelBase
    {
        public override string Name { get { return User.Name; } }
        public override string DisplayName { get { return User.DisplayName; } }
        public AdUser User { get; }

        public AdUserViewModel(AdUser user)
        {
            User = user;
            OrgUnits = string.Join(", ", user.OrgUnits);
        }
    }
}
