/*
 * Declares an IsActive flag that can be read and set, paired with an IsActiveChanged event.
 */
using System;

namespace Microsoft.Practices.Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;

    }

}
