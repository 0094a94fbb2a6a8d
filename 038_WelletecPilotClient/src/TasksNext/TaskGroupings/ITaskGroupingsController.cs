using System.Collections.ObjectModel;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    /// <summary>
    /// The task list's groupings as the toolbar offers them: the common and the personal lists and
    /// the grouping selected in each; rebuilt when the stored groupings change.
    /// </summary>
    public interface ITaskGroupingsController
    {
        ObservableCollection<INextTaskGroupingItem> CommonGroupings { get; }
        ObservableCollection<INextTaskGroupingItem> PersonalGroupings { get; }
        INextTaskGroupingItem SelectedCommonGroupingItem { get; }
        INextTaskGroupingItem SelectedPersonalGroupingItem { get; }
        void InvalidateGroupings();
    }
}
