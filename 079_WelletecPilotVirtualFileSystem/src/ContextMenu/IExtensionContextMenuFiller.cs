/*
 * Extension hook that adds items to a context menu being built for the given paths, using the
 * controller to reach registered commands.
 */
using System.Collections.Generic;
using Welletec.Pilot.VirtualFileSystem.Commands;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
{
    public interface IExtensionContextMenuFiller
    {
        void Fill(IPilotStorageMenuBuilder builder, List<PathInfo> paths, IExtensionCommandController controller);
    }
}
