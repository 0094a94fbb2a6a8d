/*
 * Adds DashboardHistoryProvider to the base provider's known types; Union drops it if the base
 * list already contains it.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.Tools
{
    public class ClientKnownTypeProvider : VisualElementsKnownTypeProvider
    {
        public override IEnumerable<Type> GetKnownTypes()
        {
            return base.GetKnownTypes().Union(new[] { typeof(DashboardHistoryProvider) });
        }
    }
}
