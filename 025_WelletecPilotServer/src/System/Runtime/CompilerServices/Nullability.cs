/*
 * Declares the nullability attributes as internal, partial and sealed. NullableAttribute keeps its
 * flags as a byte array, so the single-byte constructor wraps its value in a one-element array,
 * while NullableContextAttribute stores one flag. Neither attribute can repeat on a target or be
 * inherited.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableAttribute : Attribute
{
    public NullableAttribute(byte a) => NullableFlags = [a];
    public NullableAttribute(byte[] a) => NullableFlags = a;
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method |
    AttributeTargets.Interface,
    AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableContextAttribute : Attribute
{
    public NullableContextAttribute(byte a) => Flag = a;
}
