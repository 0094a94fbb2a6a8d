/*
 * Supplies the connection string as plain text.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IConnectionCredentials
    {
        string GetConnectionString();
    }
}
