/*
 * Names the sides a guide can refer to.
 */
namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    public enum GuideSide
    {
        /// <summary>
        /// First member, so it is the enum's default (zero) value.
        /// </summary>
        Both,
        Left,
        Right
    }
}
