/*
 * Sets the Kind of the calendar event folder type to User in stored metadata. It does nothing when
 * that type is absent; otherwise it raises the version and writes the metadata back.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    /// <summary>
    /// Update script that sets the calendar event folder type to a user type kind.
    /// </summary>
    public class S20260313_CalendarFolder
    {
        public static int Version => 20260313;

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelector,
            Func<DMetadata, Task> metadataUpdater,
            Func<Guid, Task<DObject>> objectSelector,
            Func<DObject, Task> objectUpdater)
        {
            var meta = await metadataSelector() ?? throw new Exception("Failed to read metadata.");

            var folderType = meta.Types.FirstOrDefault(x => x.Name == "calendar_event_folder_2501");
            if (folderType == null)
                return;

            folderType.Kind = TypeKind.User;

            // The version is raised only on the path that changes the type, so a missing folder
            // type leaves stored metadata untouched.
            meta.Version++;

            await metadataUpdater(meta);
        }
    }
}
