/*
 * Declares an empty sealed attribute type with no members or behavior.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
