/*
 * Supplies a connection string as plain text through a single method.
 */
namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IConnectionCredentials
    {
        string GetConnectionString();
    }
}
