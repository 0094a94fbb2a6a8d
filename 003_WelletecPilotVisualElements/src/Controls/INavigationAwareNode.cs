/*
 * Declares a read-only Guid that a node exposes as its navigation identity.
 */
using System;

namespace Welletec.Pilot.VisualElements.Controls
{
    public interface INavigationAwareNode
    {
        Guid NavigationId { get; }
    }
}
