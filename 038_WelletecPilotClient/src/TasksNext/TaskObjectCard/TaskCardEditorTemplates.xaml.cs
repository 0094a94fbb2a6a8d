/*
 * Single shared instance of a XAML resource dictionary holding task-card editor templates; the
 * private constructor leaves Instance as the only one, and the property looks up the deadline
 * template by key.
 */
using System.Windows;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public partial class TaskCardEditorTemplates
    {
        internal static readonly TaskCardEditorTemplates Instance = new TaskCardEditorTemplates();

        public DataTemplate WorkflowItemDeadlineDateEditTemplate
        {
            get { return (DataTemplate)this["WorkflowItemDeadlineDateEditTemplate"]; }
        }

        private TaskCardEditorTemplates()
        {
            InitializeComponent();
        }
    }
}
