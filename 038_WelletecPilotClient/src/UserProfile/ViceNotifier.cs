/*
 * Shows tray balloons when the current user gains or loses a vice position, meaning any position
 * other than the first in the person's Positions list. The constructor takes the current person as
 * a baseline and subscribes to person updates. Notify picks that same person out of each update
 * and compares the old and new position lists. The stored person is replaced only after both
 * comparisons, because removed positions are judged against the old person.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.Client.UserProfile
{
    public class ViceNotifier : IListener<INPerson>, IDispatchingListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly IBalloonNotificationService _balloonNotificationService;
        private INPerson _currentPerson;

        public ViceNotifier(IProjectionsRepository repository, IBalloonNotificationService balloonNotificationService, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _repository = repository;
            _balloonNotificationService = balloonNotificationService;

            UpdateCurrentPerson(_repository.CurrentPerson());
            _repository.Subscribe(this);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Notify(IEnumerable<INPerson> people)
        {
            // Updates that do not include the current user are ignored.
            var currentPerson = people.FirstOrDefault(x => x.Id == _currentPerson.Id);
            if (currentPerson == null)
                return;

            UpdateCurrentPerson(currentPerson);
        }

        private void UpdateCurrentPerson(INPerson currentPerson)
        {
            // On the first call there is no previous person, so every vice position the user holds
            // counts as newly added.
            var oldPositions = _currentPerson?.Positions ?? new int[0];
            var newPositions = currentPerson.Positions;
            // Example: old positions [10, 20] and new [10, 30] give 30 as added and 20 as removed,
            // and both count as vice because 10 stays first.
            foreach (var unit in newPositions.Except(oldPositions).Where(x => IsVicePosition(x, currentPerson)).ToList())
            {
                var organisationUnit = _repository.GetOrganisationUnit(unit);
                // A Person of -1 marks a unit with no holder, so the user is combining that
                // position. This message is skipped during construction, but the vice-of-person
                // message below is shown then as well.
                if (organisationUnit.Person == -1)
                {
                    if (_currentPerson != null)
                    {
                        var message = string.Format(Resources.YouAreCombiningPositionFormatString, organisationUnit.Title);
                        _balloonNotificationService.ShowBaloon(SpecialDirectoryProvider.ProductName, message, BalloonIcon.Info);
                    }
                }
                else
                {
                    var person = _repository.GetPerson(organisationUnit.Person);
                    // The message names the unit's holder, followed by the unit title in
                    // parentheses.
                    var message = string.Format(Resources.YouAreViceOfPersonFormatString, person.DisplayName + " (" + organisationUnit.Title + ")");
                    _balloonNotificationService.ShowBaloon(SpecialDirectoryProvider.ProductName, message, BalloonIcon.Info);
                }
            }

            // Removed positions are tested against the old person, whose first position decided
            // the vice status at that time.
            foreach (var unit in oldPositions.Except(newPositions).Where(x => IsVicePosition(x, _currentPerson)).ToList())
            {
                var organisationUnit = _repository.GetOrganisationUnit(unit);
                if (organisationUnit.Person == -1)
                {
                    var message = string.Format(Resources.YouAreNotCombiningPositionFormatString, organisationUnit.Title);
                    _balloonNotificationService.ShowBaloon(SpecialDirectoryProvider.ProductName, message, BalloonIcon.Info);
                }
                else
                {
                    var person = _repository.GetPerson(organisationUnit.Person);
                    var message = string.Format(Resources.YouAreNotViceOfPersonFormatString, person.DisplayName + " (" + organisationUnit.Title + ")");
                    _balloonNotificationService.ShowBaloon(SpecialDirectoryProvider.ProductName, message, BalloonIcon.Info);
                }
            }

            _currentPerson = currentPerson;
        }

        private bool IsVicePosition(int orgUnitId, INPerson currentPerson)
        {
            if (!currentPerson.Positions.Any())
                return false;

            return !(currentPerson.Positions.FirstOrDefault() == orgUnitId);
        }
    }
}
