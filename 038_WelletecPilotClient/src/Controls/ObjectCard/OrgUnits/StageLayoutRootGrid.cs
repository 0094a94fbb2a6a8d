/*
 * Grid for the root of a stage layout that carries a stage name and index as dependency properties
 * and supplies an AlwaysVisibleUiElementAutomationPeer for UI automation.
 */
using Welletec.Pilot.Theme.Controls;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    internal class StageLayoutRootGrid : Grid
    {
        public string StageName
        {
            // CLR wrapper over StageNameProperty, so code, bindings and styles share one stored
            // value.
            get => (string)GetValue(StageNameProperty);
            set => SetValue(StageNameProperty, value);
        }

        public int StageIndex
        {
            get => (int)GetValue(StageIndexProperty);
            set => SetValue(StageIndexProperty, value);
        }

        /// <summary>
        /// Defaults to null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty StageNameProperty =
            DependencyProperty.Register(
                    "StageName",
                    typeof(string),
                    typeof(StageLayoutRootGrid),
                    new PropertyMetadata(null));

        /// <summary>
        /// Defaults to 0, so a grid without a set index reads as index 0.
        /// </summary>
        public static readonly DependencyProperty StageIndexProperty =
            DependencyProperty.Register(
                    "StageIndex",
                    typeof(int),
                    typeof(StageLayoutRootGrid),
                    new PropertyMetadata(0));

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Returns an AlwaysVisibleUiElementAutomationPeer for this grid in place of the peer a
            // plain Grid would create.
            return new AlwaysVisibleUiElementAutomationPeer(this);
        }
    }
}
