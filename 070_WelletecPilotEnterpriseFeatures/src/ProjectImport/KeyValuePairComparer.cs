/*
 * Orders key/value pairs by the position of each key's string form in a given list of names.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    internal class KeyValuePairComparer<TKey, TValue> : IComparer<KeyValuePair<TKey, TValue>>
    {
        private IEnumerable<string> _order;

        public KeyValuePairComparer(IEnumerable<string> order)
        {
            _order = order;
        }

        public int Compare(KeyValuePair<TKey, TValue> key1, KeyValuePair<TKey, TValue> key2)
        {
            int key1Number = 0;
            int key2Number = 0;
            int number = 0;
            // Each call scans the whole list. A later duplicate overrides an earlier position, and
            // a key absent from the list keeps position 0. Example: with order "b","a", comparing
            // key "a" to key "b" gives 1 against 0, so the result is 1.
            foreach (var element in _order)
            {
                if (element == key1.Key.ToString()) // found key1
                    key1Number = number;
                if (element == key2.Key.ToString()) // found key2
                    key2Number = number;
                number++;
            }

            if (key1Number > key2Number)
                return 1;
            else if (key1Number < key2Number)
                return -1;

            return 0;
        }
    }
}
