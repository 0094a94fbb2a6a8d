/*
 * Filter rule for the layer tree. An item passes when every space-separated filter word appears,
 * ignoring case, in its own name, in some ancestor's name, or in some descendant's name, so
 * matches stay visible together with their path and their subtree. An empty or whitespace-only
 * filter matches everything.
 */
using System.Linq;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender.Layers
{
    class LayerFilterRule : IFilterRule
    {
        public bool Matches(object obj, string filter)
        {
            string[] words = filter.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;

            // The cast throws if the filtered collection holds anything other than
            // LayerItemViewModel.
            var originalItem = (LayerItemViewModel)obj;
            for (var item = originalItem; item != null; item = item.Parent)
            {
                if (ContainsAll(item, words))
                    return true;
            }
            return HasMatchingDescendant(originalItem, words);
        }

        private static bool HasMatchingDescendant(LayerItemViewModel item, string[] words)
        {
            return item.Children.Any(child => ContainsAll(child, words) || HasMatchingDescendant(child, words));
        }

        private static bool ContainsAll(LayerItemViewModel item, string[] words)
        {
            // A layer with a null name never matches a non-empty filter. Words may match anywhere
            // in the name and in any order.
            return item.Name != null &&
                   words.All(word => item.Name.IndexOf(word, System.StringComparison.InvariantCultureIgnoreCase) != -1);
        }
    }
}
