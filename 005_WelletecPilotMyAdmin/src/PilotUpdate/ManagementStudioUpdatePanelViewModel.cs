using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// The update panel: each state the update server's listener reports becomes the panel's fields
    /// (PilotUpdateInfoPanelResolver, from the fields before it).
    /// </summary>
    public class ManagementStudioUpdatePanelViewModel : PropertyChangedBase
    {
        private UpdateInfoPanelFields _fields = new UpdateInfoPanelFields();

        internal ManagementStudioUpdatePanelViewModel(UpdateServerListener listener)
        {
            listener.PilotUpdaterStateChanged += (s, e) => Fields = PilotUpdateInfoPanelResolver.GetFields(e, _fields);
        }

        public UpdateInfoPanelFields Fields
        {
            get => _fields;
            private set
            {
                _fields = value;
                NotifyOfPropertyChange(nameof(Fields));
            }
        }
    }
}
