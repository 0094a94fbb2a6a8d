using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Denotes that the instance of the attributed type is <see langword="readonly" />.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
