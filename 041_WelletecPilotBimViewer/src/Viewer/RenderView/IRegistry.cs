/*
 * Reads one Windows registry value by hive, subkey and value name, and returns it as an object.
 */
using Microsoft.Win32;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IRegistry
    {
        object GetValue(RegistryHive hive, string subKey, string valueName);
    }
}
