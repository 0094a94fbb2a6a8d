using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ListView
{
    /// <summary>
    /// The lists' "version created by" value: the name of the person who made the object's actual
    /// files version.
    /// </summary>
    public static class ListViewVersionCreatedItemConverter
    {
        public static string Convert(IObject obj, IProjectionsRepository repository)
        {
            return repository.GetPerson(obj.ActualFileSnapshot.CreatorId).ActualName();
        }
    }
}
