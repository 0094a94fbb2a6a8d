/*
 * Byte-backed border effect where None is 0, so a default value means no effect.
 */
namespace Welletec.Pilot.DataClasses.Markups.Primitives
{
    public enum BorderEffect : byte
    {
        None = 0,
        Cloud = 1
    }
}
