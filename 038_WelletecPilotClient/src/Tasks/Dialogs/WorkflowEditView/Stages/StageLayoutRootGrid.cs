/*
 * Grid that adds an int StageIndex dependency property, default 0, so a stage index can be set or
 * bound on a stage's layout root. No change callback is registered.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages
{
    class StageLayoutRootGrid : Grid
    {
        public static readonly DependencyProperty StageIndexProperty = DependencyProperty.Register("StageIndex", typeof(int), typeof(StageLayoutRootGrid), new PropertyMetadata(0));

        public int StageIndex
        {
            get { return (int)GetValue(StageIndexProperty); }
            set { SetValue(StageIndexProperty, value); }
        }
    }
}
