/*
 * Defines two attributes that carry nullability information as bytes. One holds a single flag and
 * applies to classes, structs, methods, interfaces and delegates. The other holds an array of
 * flags and applies to members, parameters, return values and generic parameters.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            // The single-flag form is stored as a one-element array, so readers see the same field
            // shape from either constructor.
            NullableFlags = new byte[] { flag };
        }
        public NullableAttribute(byte[] flags)
        {
            // The array reference is stored as passed, so the caller and this attribute share the
            // same array.
            NullableFlags = flags;
        }
    }
}
