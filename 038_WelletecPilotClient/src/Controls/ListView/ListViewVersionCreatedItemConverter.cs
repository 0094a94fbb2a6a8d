using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ListView
{
    /// <summary>
    /// The list's "created by" column: the person who made the object's actual version (its actual
    /// files snapshot), or the object's creator while it has no files.
    /// </summary>
    public static class ListViewVersionCreatedItemConverter
    {
        public static string Convert(IObject item, IProjectionsRepository repository)
        {
            var snapshot = item.ActualFileSnapshot;
            if (snapshot == null || snapshot.Files.Count == 0)
                return item.Creator.DisplayName;

            return repository.GetPerson(snapshot.CreatorId).DisplayName;
        }
    }
}
