using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Object node of the reference and element book dialogs: an object of one of the book's
    /// element types can be checked (any object when the book names none); type names are matched
    /// without regard to case, as the book's search matches them.
    /// </summary>
    internal class ReferenceBookObjectNodeViewModel : ObjectNodeViewModel
    {
        private readonly IList<string> _typesToShow;

        public ReferenceBookObjectNodeViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            IList<string> typesToShow)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _typesToShow = typesToShow;
        }

        public override bool CanBeChecked
        {
            get { return _typesToShow == null || !_typesToShow.Any() || _typesToShow.Contains(Type.Name, StringComparer.OrdinalIgnoreCase); }
        }
    }
}
