/*
 * Turns a paged selector into one lazy sequence. It requests pages of 10000 items at offsets 0,
 * 10000, 20000 and so on, yields each item, and ends at the first empty page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class MessagesAllSelectorLimitExtensions
    {
        private const int BATCH_SIZE = 10000;

        public static IEnumerable<T> Enumerate<T>(this IDataSelectorLimit<T> selector, CancellationToken ct)
        {
            int offset = 0;
            while (true)
            {
                // ToArray runs the query once per page, so the emptiness test does not run it a
                // second time.
                var selectedObjects = selector.Select(BATCH_SIZE, offset, ct).ToArray();
                if (!selectedObjects.Any())
                {
                    yield break;
                }
                foreach (var obj in selectedObjects)
                {
                    yield return obj;
                }

                offset += BATCH_SIZE;
            }
        }
    }
}
