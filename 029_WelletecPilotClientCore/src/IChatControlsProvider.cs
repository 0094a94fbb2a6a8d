/*
 * Builds a WPF view showing the chats of the object with the given id.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.ClientCore
{
    public interface IChatControlsProvider
    {
        FrameworkElement GetObjectChatsControlView(Guid objectId);
    }
}
