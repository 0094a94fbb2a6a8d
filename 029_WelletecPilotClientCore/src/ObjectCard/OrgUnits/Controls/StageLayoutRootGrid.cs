/*
 * A Grid used as a layout root that carries a stage name (default null) and a stage index (default
 * 0) as dependency properties, so XAML can bind and style them. It also replaces the Grid's
 * default automation peer with AlwaysVisibleUiElementAutomationPeer for UI automation clients.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls
{
    public class StageLayoutRootGrid : Grid
    {
        public static readonly DependencyProperty StageNameProperty =
            DependencyProperty.Register("StageName", typeof(string), typeof(StageLayoutRootGrid), new PropertyMetadata(null));

        public string StageName
        {
            get { return (string)GetValue(StageNameProperty); }
            set { SetValue(StageNameProperty, value); }
        }

        public static readonly DependencyProperty StageIndexProperty =
            DependencyProperty.Register("StageIndex", typeof(int), typeof(StageLayoutRootGrid), new PropertyMetadata(0));

        public int StageIndex
        {
            get { return (int)GetValue(StageIndexProperty); }
            set { SetValue(StageIndexProperty, value); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AlwaysVisibleUiElementAutomationPeer(this);
        }
    }
}
