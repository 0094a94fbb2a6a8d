namespace Welletec.Pilot.Common.Connection
{
    /// <summary>
    /// Asks the person to sign in again (the connection view opens its account settings).
    /// </summary>
    public interface IAuthorisationRequest
    {
        void RequestAuth();
    }
}
