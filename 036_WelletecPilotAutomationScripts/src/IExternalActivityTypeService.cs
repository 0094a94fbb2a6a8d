/*
 * Exposes a read-only list of the types used as external activities.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IExternalActivityTypeService
    {
        IReadOnlyList<Type> ExternalActivityTypes { get; }
    }
}
