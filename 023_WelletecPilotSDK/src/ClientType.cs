/*
 * Values that IClientInfo.GetClientType returns; by default numbering Desktop is 0 and Tablet is
 * 1.
 */
namespace Welletec.Pilot.SDK
{
    public enum ClientType
    {
        Desktop,
        Tablet
    }
}
