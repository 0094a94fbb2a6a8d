/*
 * When an attribute is filled automatically; OnOpen is zero and the default.
 */
namespace Welletec.Pilot.DataClasses
{
    public enum AttributeAutoFill
    {
        OnOpen,
        OnFocus,
        Disabled
    }
}
