/*
 * Fetches the object with the given root id through the supplied selector and hands it directly to
 * the supplied updater.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20230317_TestPg_Update
    {
        public static void Update(Func<Guid, DObject> selector, Action<DObject> updater, Guid rootId)
        {
            var root = selector(rootId);
            updater(root);
        }
    }
}
