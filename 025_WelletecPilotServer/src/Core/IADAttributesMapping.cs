/*
 * Holds one directory attribute name per user property read from the directory, all read-only
 * strings.
 */
namespace Welletec.Pilot.Server.Core
{
    public interface IADAttributesMapping
    {
        string AccountName { get; }
        string DisplayName { get; }
        string FullName { get; }
        string DistinguishedName { get; }
        string Mail { get; }
        string Phone { get; }
        string AccountControl { get; }
    }
}
