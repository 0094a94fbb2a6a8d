using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Security
{
    /// <summary>
    /// The viewer's names of rights the server's AccessLevel has no bit for (its eight bits are the
    /// rights it grants): no right grants them, so each is None.
    /// </summary>
    static class AccessLevelExtensions
    {
        extension(AccessLevel)
        {
            public static AccessLevel LockChangeHierarchy => AccessLevel.None;
            public static AccessLevel LockSelfChange => AccessLevel.None;
            public static AccessLevel ReadExcluded => AccessLevel.None;
            public static AccessLevel EditExcluded => AccessLevel.None;
        }
    }

    /// <summary>
    /// The viewer's older name of an object state.
    /// </summary>
    static class ObjectStateExtensions
    {
        extension(ObjectState)
        {
            public static ObjectState Deleted => ObjectState.InRecycleBin;
        }
    }
}
