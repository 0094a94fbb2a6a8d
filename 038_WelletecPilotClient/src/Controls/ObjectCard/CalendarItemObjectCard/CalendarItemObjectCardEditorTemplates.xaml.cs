/*
 * Loads the XAML resource dictionary once and hands out its schedule data template through one
 * shared instance, so callers never construct the dictionary themselves.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard
{
    /// <summary>
    /// Interaction logic for CalendarItemObjectCardEditorTemplates.xaml
    /// </summary>
    public partial class CalendarItemObjectCardEditorTemplates : ResourceDictionary
    {
        internal static readonly CalendarItemObjectCardEditorTemplates Instance = new CalendarItemObjectCardEditorTemplates();

        /// <summary>
        /// Looks the template up by key on every read rather than caching it.
        /// </summary>
        public DataTemplate ScheduleViewTemplate => (DataTemplate)this["ScheduleViewTemplate"];

        private CalendarItemObjectCardEditorTemplates()
        {
            InitializeComponent();
        }
    }
}
