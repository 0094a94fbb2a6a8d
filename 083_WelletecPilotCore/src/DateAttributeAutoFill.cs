/*
 * When a date attribute is filled in automatically; OnOpen is the zero default.
 */
namespace Welletec.Pilot.Core
{
    public enum DateAttributeAutoFill
    {
        OnOpen,
        OnFocus,
        Disabled,
    }
}
