namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The directory attributes that feed each person field (AdAttributeSettingsViewModel).
    /// </summary>
    public partial class AdAttributeSettingsView
    {
        public AdAttributeSettingsView()
        {
            InitializeComponent();
        }
    }
}
