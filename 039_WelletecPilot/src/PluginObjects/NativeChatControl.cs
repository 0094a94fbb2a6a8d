/*
 * Pairs a chat control's native view contract with its interaction object; both are set once in
 * the constructor and are read-only.
 */
using System.AddIn.Contract;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    public class NativeChatControl
    {
        public NativeChatControl(INativeHandleContract view, IChatControlsInteraction interaction)
        {
            View = view;
            Interaction = interaction;
        }

        /// <summary>
        /// System.AddIn contract for passing a native window handle across isolation boundaries
        /// such as AppDomains.
        /// </summary>
        public INativeHandleContract View { get; }

        public IChatControlsInteraction Interaction { get; }
    }
}
