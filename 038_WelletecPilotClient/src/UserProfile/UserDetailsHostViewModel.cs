using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.UserProfile
{
    /// <summary>
    /// The user details window's model (DialogService.ShowUserDetailsDialog): it shows one
    /// person's UserDetailsViewModel, and moves on to another person when the details ask for it
    /// (the acting deputy, the holder of a position the person deputises for); the details' close
    /// closes the window.
    /// </summary>
    public class UserDetailsHostViewModel : PropertyChangedBase, IDisposable
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public UserDetailsHostViewModel(int personId, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
            ShowPerson(personId);
        }

        public UserDetailsViewModel Details { get; private set; }

        public void Dispose()
        {
            Details.Dispose();
        }

        private void ShowPerson(int personId)
        {
            Details?.Dispose();
            Details = new UserDetailsViewModel(personId, _context, _dispatcher, ShowPerson, () => CloseView());
            NotifyOfPropertyChange(nameof(Details));
        }
    }
}
