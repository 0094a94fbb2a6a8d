/*
 * Colours a user state can take; None comes first, so its value is 0.
 */
namespace Welletec.Pilot.SDK
{
    public enum UserStateColorNames
    {
        None,
        Red,
        Green,
        Blue,
        Yellow,
        Orange,
        Violet,
        Gray
    }
}
