/*
 * Splits a sequence into consecutive read-only batches of at most length items;
 * RemoteStorageThread uses it to send object ids in groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.LocalStorage
{
    static class Extention
    {
        public static IEnumerable<ReadOnlyCollection<T>> Section<T>(this IEnumerable<T> source, int length)
        {
            if (length <= 0)
                throw new ArgumentOutOfRangeException("length");

            var section = new List<T>(length);

            foreach (var item in source)
            {
                section.Add(item);

                if (section.Count == length)
                {
                    yield return section.AsReadOnly();
                    // A new list is needed because the yielded read-only wrapper still views the
                    // old one. For example, 250 items with length 100 yield 100, 100, then 50.
                    section = new List<T>(length);
                }
            }

            if (section.Count > 0)
                yield return section.AsReadOnly();
        }
    }
}
