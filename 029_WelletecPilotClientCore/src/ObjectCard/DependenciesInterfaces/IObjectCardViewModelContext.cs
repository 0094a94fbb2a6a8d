/*
 * Bundles the five services an object card view model depends on behind one object, from dialogs
 * and connection state to extensions and the working calendar.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using IExtensionsService = Welletec.Pilot.Common.IExtensionsService;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces
{
    public interface IObjectCardViewModelContext
    {
        IObjectCardDialogService DialogService { get; }
        IConnectionListener ConnectionListener { get; }
        IContextWrapper Context { get; }
        /// <summary>
        /// Resolves to the Welletec.Pilot.Common type through the alias in the usings.
        /// </summary>
        IExtensionsService ExtensionsObserver { get; }
        ICalendarObserver CalendarObserver { get; }
    }
}
