/*
 * Declares an empty context class that is passed across application domain boundaries by
 * reference, not copied.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class DocumentExplorerDetailsTabsContext : MarshalByRefObject
    {
    }
}
