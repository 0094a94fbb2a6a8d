using System;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// Indicates that the class implements a notification when active changes.
    /// </summary>
    public interface IActiveAware
    {
        /// <summary>
        /// Indicates if the class is active or not.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Notifies that the value for <see cref="IsActive"/> has changed.
        /// </summary>
        event EventHandler IsActiveChanged;
    }
}
