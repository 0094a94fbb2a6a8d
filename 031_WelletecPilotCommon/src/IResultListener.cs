using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public interface IResultListener<in T>
    {
        /// <summary>
        /// Delivers a batch of results with its load kind.
        /// </summary>
        void Notify(IEnumerable<T> result, LoadResultKind resultKind);
    }
}
