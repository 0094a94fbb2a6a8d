/*
 * Accepts a server URI only when ConnectionValidator judges it to be a valid URL to a database.
 */
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.Client
{
    internal class DatabaseUriValidationStrategy : ServerUriValidationStrategyBase
    {
        public DatabaseUriValidationStrategy() { }

        public override bool Validate(string serverUri)
        {
            return ConnectionValidator.IsValidUrlToDatabase(serverUri);
        }
    }
}
