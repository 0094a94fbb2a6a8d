/*
 * View model for one person in a vice list, subscribed to person updates from construction on.
 * Notify swaps in the updated person with the same Id and raises change for all properties, which
 * refreshes the derived Name, state icon, IsInactive and MainPosition. MainPositionName and the
 * two vice flags change only through the constructor or their setters, never through updates.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataClasses = Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.UserProfile
{
    public class VicePerson : PropertyChangedBase, IListener<INPerson>, IDispatchingListener
    {
        private IContextThreadDispatcher _dispatcher;
        private INPerson _person;

        public VicePerson(INPerson person, string mainPositionName, IProjectionsRepository repository, IContextThreadDispatcher dispatcher, bool isPermanentVice = false, bool isActiveVice = false)
        {
            _dispatcher = dispatcher;
            _person = person;
            IsPermanentVice = isPermanentVice;
            IsActiveVice = isActiveVice;
            MainPositionName = mainPositionName;

            repository.Subscribe(this);
        }

        public int PersonId => _person.Id;

        public ImageSource VicePersonState
        {
            get
            {
                // Inactivity wins over active vice status, so an inactive active vice shows the
                // assigned icon.
                if (IsInactive)
                    return Icons.Instance.AssignedIcon;
                if (IsActiveVice)
                    return Icons.Instance.ActiveViceIcon;

                return Icons.Instance.UserProfileIcon;
            }
        }

        public string Name
        {
            get
            {
                if (IsInactive)
                    return $"({Resources.InactiveString}) {_person.DisplayName}";

                return _person.DisplayName;
            }
        }

        /// <summary>
        /// Plain auto-properties: setting them raises no change notification by itself.
        /// </summary>
        public bool IsPermanentVice { get; set; }

        public bool IsActiveVice { get; set; }

        public bool IsInactive => _person.IsInactive;

        public string MainPositionName { get; }

        public int MainPosition => _person.MainPosition();

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Notify(IEnumerable<INPerson> persons)
        {
            var newPerson = persons.FirstOrDefault(p => p.Id == _person.Id);
            if (newPerson != null)
            {
                _person = newPerson;
                NotifyOfAllPropertiesChanged();
            }
        }
    }
}
