namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Saves and restores the settings of an ISupportSettingsSerialization object. Restore fills
    /// the given instance in place.
    /// </summary>
    public interface ISettingsSerializer
    {
        void Save(object obj);

        void Restore(object obj);
    }
}
