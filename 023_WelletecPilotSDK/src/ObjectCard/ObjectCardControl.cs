using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.SDK.ObjectCard
{
    /// <summary>
    /// An object card the client builds for an add-in: shown as the card view itself (add-ins put
    /// it in a ContentControl), with the interaction that reads and steers the card.
    /// </summary>
    public class ObjectCardControl : ContentControl
    {
        public ObjectCardControl(FrameworkElement view, IObjectCardControlInteraction interaction)
        {
            Content = view;
            Interaction = interaction;
        }

        public IObjectCardControlInteraction Interaction { get; }
    }
}
