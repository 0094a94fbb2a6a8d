using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Receives a batch of changed items.
    /// </summary>
    public interface IListener<in T>
    {
        void Notify(IEnumerable<T> e);
    }
}
