using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public static class ObjectPathExtensions
    {
        /// <summary>
        /// The ids from the object up to its mounted ancestor (the drive's project or work
        /// folder), the object first; empty when no mounted ancestor is reached or a mountable
        /// one on the way is not mounted.
        /// </summary>
        public static List<Guid> GetPathToMountedParent(this IObject fileObject, ISettingsProvider settingsProvider)
        {
            var mounted = new MountedSettingsProvider(settingsProvider).GetIds()
                .Concat(new MountedWorkFolderSettingsProvider(settingsProvider).GetIds()).ToList();
            var path = new List<Guid> { fileObject.Id };
            for (var item = fileObject; !mounted.Contains(item.Id); )
            {
                if (item.Type != null && item.Type.IsMountable)
                    return new List<Guid>();
                item = item.Parent;
                if (item == null)
                    return new List<Guid>();
                path.Add(item.Id);
            }
            return path;
        }
    }
}
