#if NET5_0_OR_GREATER
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks readonly members and in parameters for runtimes that lack this attribute.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute() { }
    }
}
#endif
