/*
 * Exposes a person's account data as get-only values. Positions is a read-only collection of
 * IPosition entries, while AllOrgUnits holds organisation unit ids as ints.
 */
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK
{
    public interface IPerson
    {
        int Id { get; }
        string Login { get; }
        string DisplayName { get; }
        ReadOnlyCollection<IPosition> Positions { get; }
        IPosition MainPosition { get; }
        string Comment { get; }
        string Sid { get; }
        bool IsDeleted { get; }
        bool IsAdmin { get; }
        string ActualName { get; }
        string FullName { get; }
        string ServiceInfo { get; }
        ReadOnlyCollection<int> AllOrgUnits { get; }
    }
}
