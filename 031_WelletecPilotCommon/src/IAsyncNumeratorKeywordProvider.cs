using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Asynchronous form of INumeratorKeywordProvider: null for an unknown keyword.
    /// </summary>
    public interface IAsyncNumeratorKeywordProvider<in T>
    {
        Task<object> GetValueAsync(T obj, string keyword, string format, int depth = 0);
        Task<IEnumerable<object>> GetValuesAsync(T obj, string keyword, string format, int depth = 0);
    }
}
