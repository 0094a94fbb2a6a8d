#if !NET5_0_OR_GREATER
namespace Microsoft.CodeAnalysis
{
 
    /// <summary>
    /// Indicates that the attributed type was introduced by the compiler.
    /// </summary>
    [System.AttributeUsageAttribute(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, Inherited=false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute ()
        {
        }
    }
}
#endif
