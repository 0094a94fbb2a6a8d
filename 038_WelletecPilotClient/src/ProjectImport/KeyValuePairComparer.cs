/*
 * Orders key/value pairs by the position of each key's text in a given list of names. A key not in
 * the list gets position 0 and compares equal to the first name. If a name appears twice, its last
 * position counts. Each comparison walks the whole list.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectImport
{
    class KeyValuePairComparer<TKey, TValue> : IComparer<KeyValuePair<TKey, TValue>>
    {
        IEnumerable<string> _order;

        public KeyValuePairComparer(IEnumerable<string> order)
        {
            _order = order;
        }

        public int Compare(KeyValuePair<TKey, TValue> key1,
           KeyValuePair<TKey, TValue> key2)
        {
            int key1Pos = 0;
            int key2Pos = 0;

            int index = 0;
            foreach (string key in _order)
            {
                if (key == key1.Key.ToString())
                    key1Pos = index;
                if (key == key2.Key.ToString())
                    key2Pos = index;
                index++;
            }

            if (key1Pos > key2Pos)
                return 1;

            if (key1Pos == key2Pos)
                return 0;

            return -1;
        }
    }
}
