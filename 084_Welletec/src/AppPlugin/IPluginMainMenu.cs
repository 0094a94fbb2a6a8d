using System;
using Proxy.Net.CrossPlatform;

namespace Welletec.AppPlugin
{
    /// <summary>
    /// The host's main menu as a plugin sees it: a command is added under its caption and index.
    /// </summary>
    public interface IPluginMainMenu : IHYCrossPlatformInterface
    {
        void AddCommand(String aCaption, int aIndex);
    }
}
