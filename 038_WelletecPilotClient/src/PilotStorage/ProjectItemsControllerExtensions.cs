/*
 * Extension helpers that resolve backslash-separated virtual paths to project items and walk up
 * the item tree to the nearest ECM document.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage
{
    public static class ProjectItemsControllerExtensions
    {
        /// <summary>
        /// Empty segments are dropped, so "\A\\B\" is looked up as the two segments "A" and "B".
        /// </summary>
        public static ProjectItem GetProjectItemByPath(this IProjectItemsController controller, string path)
        {
            return controller.GetProjectItemByPath(path.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static StoredProjectItem GetFirstEcmDocumentItemByPath(this IProjectItemsController controller, string path)
        {
            if (!(controller.GetProjectItemByPath(path) is StoredProjectItem item))
            {
                return null;
            }
            if (item.StorageItem.Type.IsEcmDocument())
            {
                return item;
            }
            // Climbs through stored parents and returns null when a parent is not a
            // StoredProjectItem or when no ancestor is an ECM document.
            while (item != null)
            {
                var parent = item.Parent as StoredProjectItem;
                if (parent != null && parent.StorageItem.Type.IsEcmDocument())
                {
                    return parent;
                }
                item = parent;
            }
            return null;
        }
    }
}
