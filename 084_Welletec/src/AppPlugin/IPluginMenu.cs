using Proxy.Net.CrossPlatform;

namespace Welletec.AppPlugin
{
    /// <summary>
    /// A plugin that adds commands to the host's main menu: the host lets it add them, then calls
    /// back with the index of the chosen one.
    /// </summary>
    public interface IPluginMenu : IHYCrossPlatformInterface
    {
        void InitMainMenu(IPluginMainMenu aMenu);
        void CallMainMenu(int aIndex);
    }
}
