/*
 * Turns a callback-based annotation filter loader into a Task. LoadAsync creates a
 * PilotAnnotationFilterLoader and registers this object as its listener. It then returns a task
 * that completes when the loader calls FilterLoaded with the filter items. The remaining interface
 * members are no-ops.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    internal class AsyncAnnotationFiltersLoader : IAnnotationFilters
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// A TaskCompletionSource can complete only once, so each instance serves a single load,
        /// and the task finishes on the first FilterLoaded call.
        /// </summary>
        private readonly TaskCompletionSource<IReadOnlyList<IAnnotationFilterItem>> _tcs = new TaskCompletionSource<IReadOnlyList<IAnnotationFilterItem>>();

        public AsyncAnnotationFiltersLoader(IContextWrapper context, IDialogService dialogService)
        {
            _context = context;
            _dialogService = dialogService;
        }

        public Task<IReadOnlyList<IAnnotationFilterItem>> LoadAsync()
        {
            var loader = new PilotAnnotationFilterLoader(_context, _dialogService);
            loader.StartListening(this);

            return _tcs.Task;
        }

        void IAnnotationFilters.FilterLoaded(IEnumerable<IAnnotationFilterItem> filterItems)
        {
            // ToList enumerates the items once into a new list, so the task result does not depend
            // on the loader's enumerable afterwards.
            _tcs.SetResult(filterItems.ToList());
        }

        void IAnnotationFilters.SetFilter(IAnnotationFilterItem filter)
        {
            //no implementation needed
        }

        void IAnnotationFilters.StartFilterListening()
        {
            //no implementation needed
        }

        IAnnotationFilterItem IAnnotationFilters.SelectedFilter {get;set;}

        void IAnnotationFilters.Search(string searchString)
        {
            //no implementation needed
        }
    }
}
