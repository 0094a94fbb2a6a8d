using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Represents interface of control's provider that can be used for communication between
    /// Welletec.Pilot platform and plugins in case of different AppDomains. 
    /// </summary>
    public interface IControlsProviderCrossDomain
    {
        /// <summary>
        /// Gets chat control
        /// </summary>
        /// <param name="objectId">Guid of object that is owner of chat messages</param>
        /// <param name="options">Chat options</param>
        /// <returns>Native implementation of chat control</returns>
        NativeChatControl GetObjectChatControl(Guid objectId, IChatControlsOptions options = null);

        /// <summary>
        /// Gets default chat options
        /// </summary>
        IChatControlsOptions NewChatControlOptions();
    }
}
