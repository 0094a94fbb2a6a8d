using System.ComponentModel;

namespace Welletec.Pilot.PDF2XPS
{
    public interface ISettingsContainer
    {
        bool IsEnabled { get; set; }
        bool IsNeedToUseLicense { get; set; }
    }

    /// <summary>
    /// The plug-in's per-user settings; PropertyChanged names the setting that changed.
    /// </summary>
    public interface ISettings : ISettingsContainer, INotifyPropertyChanged
    {
    }
}
