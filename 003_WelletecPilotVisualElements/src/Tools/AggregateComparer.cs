 /*
  * Chains several non-generic comparers into one. The comparers run in the order they were added,
  * and the first nonzero result decides, so later comparers only break ties left by earlier ones.
  */
 using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// http://stackoverflow.com/questions/277383/sorting-multiple-columns-in-listview-with-icomparer-in-wpf
    /// </summary>
    public class AggregateComparer : IComparer
    {
        public AggregateComparer()
        {
            _comparers = new List<IComparer>();
        }

        public bool IsEmpty
        {
            get { return !_comparers.Any(); }
        }

        public void Add(IComparer comparer)
        {
            _comparers.Add(comparer);
        }
        
        public int Compare(object x, object y)
        {
            // If there are no comparers, or every comparer returns zero, the result stays 0. For
            // example, if comparer A returns 0 and comparer B returns -1, the method returns -1.
            var result = 0;

            foreach (var comparer in _comparers)
            {
                var compare = comparer.Compare(x, y);

                if (compare != 0)
                {
                    return compare;
                }
            }

            return result;
        }

        private readonly List<IComparer> _comparers;
    }
}
