using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Represents a strategy to validate URI to Pilot-Server
    /// </summary>
    internal class ServerUriValidationStrategy : ServerUriValidationStrategyBase
    {
        /// <summary>
        /// Check whether the specified URI is valid or not.
        /// </summary>
        /// <param name="serverUri">URI to validate</param>
        /// <returns><c>True</c> if URI is valid</returns>
        public override bool Validate(string serverUri)
        {
            // The check is delegated to the shared connection validator, so every caller uses the
            // same rule.
            return ConnectionValidator.IsValidUrlToServer(serverUri);
        }
    }
}
