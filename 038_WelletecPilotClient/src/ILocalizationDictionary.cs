/*
 * Contract for looking up a localized string by its key.
 */
namespace Welletec.Pilot.Client
{
    public interface ILocalizationDictionary
    {
        string GetLocalizedValue(string key);
    }
}
