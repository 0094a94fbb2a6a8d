/*
 * Tries to read remarks settings from a configuration string in Try style: it returns a bool and
 * puts the parsed value in an out parameter.
 */
namespace Welletec.Pilot.SDK
{
    public interface ITypeConfigurationParser
    {
        bool TryParseRemarksConfiguration(string configuration, out IRemarksConfiguration remarksConfiguration);
    }
}
