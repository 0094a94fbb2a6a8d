/*
 * Declares the key-to-text lookup that localized strings are read through.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface ILocalizationDictionary
    {
        /// <summary>
        /// LocalizationResources.Dictionary can swap in any implementation of this lookup.
        /// </summary>
        string GetLocalizedValue(string key);
    }
}
