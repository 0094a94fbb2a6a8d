using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// The CAD farm server's operations journal as its clients reach it through server commands
    /// (named Constants.CadFarmName), as the BIM server's is through IBimOperationsManager.
    /// </summary>
    public interface ICadFarmOperationManager
    {
        Task<IReadOnlyList<ServerOperation>> GetRecentServerOperations(int limit, int offset);
    }
}
