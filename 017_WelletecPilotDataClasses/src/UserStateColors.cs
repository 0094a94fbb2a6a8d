using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Named colour of a user state; viewers map each name to a theme colour. Stored by value,
    /// so append new names only.
    /// </summary>
    [ProtoContract]
    public enum UserStateColors
    {
        Default,
        Transparent,
        LightGreen,
        Green,
        SkyBlue,
        Magenta,
        Orange,
        Yellow,
        None,
        Red,
        Blue,
        Violet,
        Gray
    }
}
