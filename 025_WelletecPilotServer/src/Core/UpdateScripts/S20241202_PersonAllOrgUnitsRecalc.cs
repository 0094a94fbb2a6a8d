/*
 * Rebuilds each person's AllOrgUnits from scratch. It becomes the union of the unit ids on the
 * path from unit 0 down to each of the person's positions and groups. For a position marked as
 * boss, the unit that lists it as a child is also added to BossOf. Persons are changed in place,
 * and the same list is returned. The id dictionary is built once and shared by every lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.Server.Core.UpdateScripts;

public static class S20241202_PersonAllOrgUnitsRecalc
{
    public static IReadOnlyList<DPerson> UpdateScript(IReadOnlyList<DPerson> persons, IReadOnlyList<DOrganisationUnit> orgUnits)
    {
        // ToDictionary throws if two units share an Id.
        var orgUnitsDict = orgUnits.ToDictionary(k => k.Id, v => v as INOrganisationUnit);
        foreach (var dPerson in persons)
        {
            UpdatePerson(dPerson, orgUnitsDict);
        }

        return persons;
    }

    private static void UpdatePerson(DPerson dPerson, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
    {
        // AllOrgUnits is cleared so that stale units do not survive. BossOf is not cleared: it
        // only gains ids and skips ones it already holds.
        dPerson.AllOrgUnits.Clear();
        foreach (var positionId in dPerson.Positions)
        {
            if (orgUnits.TryGetValue(positionId, out var orgUnit))
            {
                if (orgUnit.IsBoss)
                {
                    // A linear scan for the first unit whose Children contains the position.
                    var parentPosition = orgUnits.Values
                        .FirstOrDefault(x => x.Children.Contains(positionId));
                    if (parentPosition != null && !dPerson.BossOf.Contains(parentPosition.Id))
                    {
                        dPerson.BossOf.Add(parentPosition.Id);
                    }
                }
                // Positions missing from the dictionary add nothing. Groups are not checked, but
                // unknown ids simply give an empty path.
                dPerson.AllOrgUnits.UnionWith(FindPathToPosition(positionId, orgUnits));
            }
        }
        foreach (var group in dPerson.Groups)
        {
            dPerson.AllOrgUnits.UnionWith(FindPathToPosition(group, orgUnits));
        }
    }

    private static IEnumerable<int> FindPathToPosition(int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
    {
        var path = new List<int>();
        // The path is built from the bottom up. For 0 → 5 → 12, the recursion adds 12 and then 5,
        // and the root comes last, giving [12, 5, 0]. If unit 0 is missing or the target cannot be
        // reached, the result is empty. A target of 0 gives [0].
        if (orgUnits.TryGetValue(0, out var root) && FindPathRecursive(root, positionId, orgUnits, path))
        {
            path.Add(root.Id);
            return path;
        }
        return Enumerable.Empty<int>();
    }

    /// <summary>
    /// Depth-first search: the first branch that reaches the target wins, and each level appends
    /// its child id as the recursion unwinds.
    /// </summary>
    private static bool FindPathRecursive(INOrganisationUnit parent, int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, List<int> path)
    {
        if (parent.Id == positionId)
            return true;

        foreach (var childId in parent.Children)
        {
            if (orgUnits.TryGetValue(childId, out var child) && FindPathRecursive(child, positionId, orgUnits, path))
            {
                path.Add(childId);
                return true;
            }
        }
        return false;
    }
}
