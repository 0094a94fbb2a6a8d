/*
 * Defines the lookup contract that maps a resource key to display text.
 */
namespace Welletec.Pilot.UpdateManager
{
	public interface ILocalizationDictionary
	{
		string GetLocalizedValue(string key);
	}
}
