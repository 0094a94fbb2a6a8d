using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Told of object changes after the client has applied them.
    /// </summary>
    public interface IObjectChangeHandler
    {
        void OnChanged(IEnumerable<DataObjectChange> changes);
    }
}
