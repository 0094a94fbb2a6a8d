/*
 * Declares two enums: four kinds of position entry and three position types. Canceled is first, so
 * it is the zero default.
 */
namespace Welletec.Pilot.MyAdmin
{
    public enum PositionKindInfo
    {
        MainPosition,
        PermanentVicePerson,
        VicePerson,
        Group,
    }

    public enum PositionType
    {
        Canceled,
        Common,
        Boss,
    }
}
