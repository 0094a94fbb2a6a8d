/*
 * Carries a version's creation date, creator and reason as display strings for binding. Each
 * setter stores the value and then raises a change notification naming that property. It does not
 * compare with the old value, so assigning the same value still notifies.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems
{
    public class ToolbarVersionSubMenuItem : PropertyChangedBase
    {
        private string _createdDate;
        private string _creator;
        private string _reason;

        public string CreatedDate
        {
            get { return _createdDate; }
            set
            {
                _createdDate = value;
                NotifyOfPropertyChange(nameof(CreatedDate));
            }
        }
        public string Creator
        {
            get { return _creator; }
            set
            {
                _creator = value;
                NotifyOfPropertyChange(nameof(Creator));
            }
        }

        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                NotifyOfPropertyChange(nameof(Reason));
            }
        }
    }
}
