using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.UserProfile
{
    /// <summary>
    /// The state of the user profile popup that the main window opens (DialogService's
    /// ShowUserProfileWindow): whether the popup is shown, and whether it stays open while another
    /// window takes the focus (the popup closes itself on deactivation otherwise).
    /// </summary>
    public class UserProfileViewModel : PropertyChangedBase
    {
        private bool _isUserProfileWindowVisible;
        private bool _keepPopupOpen;

        public bool IsUserProfileWindowVisible
        {
            get { return _isUserProfileWindowVisible; }
            set
            {
                if (_isUserProfileWindowVisible == value)
                    return;
                _isUserProfileWindowVisible = value;
                NotifyOfPropertyChange(() => IsUserProfileWindowVisible);
            }
        }

        public bool KeepPopupOpen
        {
            get { return _keepPopupOpen; }
            set
            {
                if (_keepPopupOpen == value)
                    return;
                _keepPopupOpen = value;
                NotifyOfPropertyChange(() => KeepPopupOpen);
            }
        }
    }
}
