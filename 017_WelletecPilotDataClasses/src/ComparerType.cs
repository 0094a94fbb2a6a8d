using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Default = 0 matches the enum's own default value.
    /// </summary>
    [ProtoContract]
    public enum ComparerType
    {
        Default = 0,
        OrgUnitTitle = 1,
        UserStateTitle = 2,
        // Named by the desktop client (038).
        NumericSorting = 3
    }
}
