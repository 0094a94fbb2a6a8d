namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// Interface for localization resources.
    /// </summary>
    public interface ILocalizationDictionary
    {
        /// <summary>
        /// Returns localizated value by key.
        /// </summary>
        /// <param name="key">Resource key.</param>
        /// <returns>Localized value.</returns>
        string GetLocalizedValue(string key);
    }
}
