/*
 * Reads registry values and writes, creates or deletes keys. The calls that change the registry
 * return a bool result.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IRegistry
    {
        object GetValue(string hkcuSubKey, string valueName);
        bool SetValue(string hkcuSubKey, string valueName, object value);
        bool CreateKey(string hkcuSubKey);
        bool DeleteKey(string hkcuSubKey, string deleteSubKey);
    }
}
