using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Cuts the sequence, in order, into parts of partSize items; the last part holds the rest.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int partSize)
        {
            if (partSize < 1)
                throw new ArgumentOutOfRangeException(nameof(partSize));

            var part = new List<T>(partSize);
            foreach (var item in source)
            {
                part.Add(item);
                if (part.Count == partSize)
                {
                    yield return part;
                    part = new List<T>(partSize);
                }
            }

            if (part.Count > 0)
                yield return part;
        }
    }
}
