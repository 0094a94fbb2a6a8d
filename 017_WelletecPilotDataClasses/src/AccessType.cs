/*
 * Byte-sized choice between Allow and Deny, valued 0 and 1 by declaration order.
 */
namespace Welletec.Pilot.DataClasses
{
    public enum AccessType : byte
    {
        Allow,
        Deny
    }
}
