/*
 * Declares the dialog operations an object card needs, together with a dispatcher for the UI
 * thread. These include a generic content dialog and pickers for organisation units, element books
 * and reference books, each given a projections repository. Results come back in different shapes:
 * an enumeration of ints, a list of objects, or a nullable bool paired with an out list.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Dialogs;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces
{
    public interface IObjectCardDialogService
    {
        IContextThreadDispatcher UiThreadDispatcher { get; }

        /// <summary>
        /// The nullable result means callers must handle null as well as true and false.
        /// </summary>
        bool? ShowDialog(object content, DialogOptions options = null);

        IEnumerable<int> ShowOrganisationUnitsPickerDialog
            (IProjectionsRepository repository, PositionDialogOption positionOptions);

        IList<IObject> ShowElementBookView
            (IProjectionsRepository repository,
                ElementBookDescription config,
                string serializationId,
                DialogOptions options);

        /// <summary>
        /// Unlike ShowElementBookView, the chosen objects arrive through the out parameter, while
        /// the return value carries the dialog outcome.
        /// </summary>
        bool? ShowReferenceBookView
            (IProjectionsRepository repository,
                ReferenceBookConfiguration config,
                string serializationId,
                DialogOptions options,
                out IList<IObject> checkedItems);

        DelegateCommand<int?> ShowUserDetailsCommand { get; }
    }
}
