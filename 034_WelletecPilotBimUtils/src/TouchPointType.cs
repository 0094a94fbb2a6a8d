/*
 * Flags enum: Remark is 1 and Panorama is 2, so together they make 3.
 */
namespace Welletec.Pilot.BimUtils
{
    [System.Flags]
    public enum TouchPointType
    {
        Remark = 1,
        Panorama = 1 << 1
    }
}
