using System.Collections;
using System.Collections.Generic;
using System.Security;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Types of compare inner algorithm
    /// </summary>
    public enum DataGridColumnSortComparer
    {
        /// <summary>
        /// Default algorithm: System.Collections.Comparer.Default
        /// </summary>
        Default,
        /// <summary>
        /// Natural order algorithm (compare string with letters and figures)
        /// </summary>
        NaturalOrder
    }
}
