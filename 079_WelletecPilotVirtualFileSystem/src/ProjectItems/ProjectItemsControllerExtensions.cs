/*
 * Splits a path on forward and back slashes, dropping empty segments, and looks up the item by
 * those segments; for example "/a//b\c" becomes ["a","b","c"].
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    internal static class ProjectItemsControllerExtensions
    {
        private static readonly char[] Separators = { '/', '\\' };
     
        public static ProjectItem GetProjectItemByPath(this ProjectItemsController controller, string path)
        {
            return controller.GetProjectItemByPath(path.Split(Separators, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
