/*
 * Marker interface with no members; implementing it adds no obligations.
 */
namespace Welletec.Pilot.SDK
{
    public interface ICertificateManager
    {
    }
}
