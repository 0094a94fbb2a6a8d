/*
 * Adds IsInherited to card control view models; it is true exactly when InheritedAttributeInfo is
 * non-null.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public static class CardControlViewModelExtensions
    {
        public static bool IsInherited(this ICardControlViewModel viewModel)
        {
            return viewModel.InheritedAttributeInfo != null;
        }
    }
}
