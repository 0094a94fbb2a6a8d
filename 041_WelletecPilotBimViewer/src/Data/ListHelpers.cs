using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.BimViewer.Data
{
    public static class ListHelpers
    {
        /// <summary>
        /// Splits the elements of a sequence into chunks containing maximum of
        /// <paramref name="chunkSize" /> elements.
        /// Every chunk is of type <see cref="IReadOnlyList{T}"/> and could be iterated or indexed through.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the <see cref="IEnumerable{T}" /> collection.</typeparam>
        /// <param name="source">Sequence of elements to enumerate.</param>
        /// <param name="chunkSize">Maximum elements in the list.</param>
        /// <param name="token">Cancellation token. If the operation is cancelled, the enumeration stops.</param>
        /// <returns>
        /// A sequence of <see cref="IReadOnlyList{T}" /> objects that contain the source elements. Every chunk of the sequence
        /// contains <paramref name="chunkSize" /> elements, except the last one, which may contain fewer.
        /// </returns>
        public static IEnumerable<IReadOnlyList<T>> Batch<T>(this IEnumerable<T> source, int chunkSize, CancellationToken token)
        {
            // One enumerator is shared by all chunks, so the source is walked once. As an
            // iterator, nothing runs until the first MoveNext.
            using (var e = source.GetEnumerator())
            {
                // This MoveNext positions e on the first element of the next chunk. The inner loop
                // reads Current before advancing.
                while (e.MoveNext() && !token.IsCancellationRequested)
                {
                    // A negative chunkSize throws here. Zero still yields chunks of one, because
                    // the size check follows Add.
                    var list = new List<T>(chunkSize);

                    for (int i = 0; ; ++i)
                    {
                        if (token.IsCancellationRequested)
                        {
                            // Cancellation mid-chunk drops the partial chunk instead of yielding
                            // it.
                            yield break;
                        }

                        list.Add(e.Current);

                        // With chunkSize 3 and 7 items, the chunks are 3, 3 and 1.
                        if (i+1 >= chunkSize || !e.MoveNext())
                        {
                            break;
                        }
                    }
                    yield return list;
                }
            }
        }
    }
}
