using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    /// <summary>
    /// A user state of the database's metadata as the state lists show it: its id, name and
    /// display name (the state's title); Init takes fresh data of the state.
    /// </summary>
    public class UserStateViewModelBase : PropertyChangedBase
    {
        private MUserState _userState;

        public UserStateViewModelBase(MUserState state)
        {
            Init(state);
        }

        public MUserState UserState
        {
            get { return _userState; }
        }

        public Guid Id
        {
            get { return _userState.Id; }
        }

        public string Name
        {
            get { return _userState.Name; }
        }

        public string DisplayName
        {
            get { return _userState.Title; }
        }

        protected void Init(MUserState state)
        {
            _userState = state ?? throw new ArgumentNullException(nameof(state));
            NotifyOfPropertyChange(nameof(UserState));
            NotifyOfPropertyChange(nameof(Name));
            NotifyOfPropertyChange(nameof(DisplayName));
        }
    }
}
