/*
 * Fluent setup: both methods return ICommandSetup, so parameter and text calls can be chained.
 */
using System.Data;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public interface ICommandSetup
    {
        ICommandSetup WithCommandParameter(string parameterName, DbType parameterType);

        ICommandSetup WithCommandText(string command);
    }
}
