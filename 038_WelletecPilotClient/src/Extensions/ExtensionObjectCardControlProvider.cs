/*
 * Builds object card views for extensions, either for a new object of a given type under a parent
 * or for an existing object. Both public methods convert their inputs and meet in
 * GetObjectCardControlCore. That method looks up the parent, fills a new
 * ExtensionsObjectCardViewModel and binds an ObjectCardView to it. The view model exposes the
 * card's validity, change state, values and update notifications to extensions through
 * IObjectCardControlInteraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Extensions
{
    public class ExtensionObjectCardControlProvider : IObjectCardControlProvider
    {
        private readonly IViewModelContext _viewModelContext;

        public ExtensionObjectCardControlProvider(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
        }

        public ObjectCardControl GetObjectCardControl(Guid newObjectId, IType newObjectType,
                                                      Guid parentObjectId,
                                                      IDictionary<string, object> initAttributes)
        {
            // Initial attribute values are wrapped in DValue under the same keys, and a null
            // dictionary stays null. A card for a new object is never read-only.
            return GetObjectCardControlCore(DataObjects.Convert(newObjectType), newObjectId, null, parentObjectId,
                                            initAttributes?.ToDictionary(x => x.Key, x => new DValue { Value = x.Value }));
        }

        public ObjectCardControl GetObjectCardControl(Guid objectId, bool isReadonly)
        {
            var obj = _viewModelContext.Context.GetRepository().GetObject(objectId);
            // An object without a parent passes Guid.Empty as the parent id, and no initial
            // attributes are given.
            return GetObjectCardControlCore(obj.Type, obj.Id, obj, obj.Parent?.Id ?? Guid.Empty, null, isReadonly);
        }

        private ObjectCardControl GetObjectCardControlCore(INType objectType, Guid currentObjectId, IObject editedObject,
                                                           Guid parentObjectId, IReadOnlyDictionary<string, DValue> initAttributes,
                                                           bool isReadonly = false)
        {
            var repository = _viewModelContext.Context.GetRepository();
            var parentObject = repository.GetObject(parentObjectId);

            var vm = new ExtensionsObjectCardViewModel(_viewModelContext.ObjectCardContext);
            vm.CreateCard(objectType, currentObjectId, editedObject, parentObject, initAttributes, isReadonly);

            // Only a new card, with no edited object, shows the current person's name as its
            // author.
            if (editedObject == null)
            {
                var currentPerson = repository.CurrentPerson();
                vm.CreatedAuthor = currentPerson.ActualName();
            }

            var view = new ObjectCardView();
            view.DataContext = vm;
            // The view's compact scrollbar follows SetUseCompactScrollBar on the view model, which
            // UseCompactScrollbar switches on.
            view.SetBinding(ObjectCardView.UseCompactScrollbarProperty, new System.Windows.Data.Binding("SetUseCompactScrollBar"));
            return new ObjectCardControl(view, vm);
        }
    }

    sealed class ExtensionsObjectCardViewModel : ObjectCardViewModel, IObjectCardControlInteraction
    {
        public event EventHandler OnObjectCardUpdated;

        public ExtensionsObjectCardViewModel(IObjectCardViewModelContext viewModelContext) : base(viewModelContext)
        {
            // Every change of the card's values raises OnObjectCardUpdated, always with a null
            // sender.
            ValuesChanged += ExtensionsObjectCardViewModelValuesChanged;
        }

        private void ExtensionsObjectCardViewModelValuesChanged(object sender, EventArgs eventArgs)
        {
            OnObjectCardUpdated?.Invoke(null, EventArgs.Empty);
        }

        bool _setUseCompactScrollBar;
        public bool SetUseCompactScrollBar 
        {
            get { return _setUseCompactScrollBar; }
            set
            {
                _setUseCompactScrollBar = value;
                // The change notification lets the binding set in GetObjectCardControlCore update
                // the view.
                NotifyOfPropertyChange("SetUseCompactScrollBar");
            }
        }

        public bool GetIsValidInput()
        {
            return IsValidInput;
        }

        public bool GetIsDataChanged()
        {
            return IsDataChanged;
        }

        public bool GetIsChildDialogOpen()
        {
            return IsChildDialogOpen;
        }

        public IDictionary<string, ObjectCardValue> GetValues()
        {
            // Each entry copies the raw value, or null when there is no DValue, together with a
            // new list of target ids. A new dictionary is built on each call.
            return Values.ToDictionary(x => x.Key, x => new ObjectCardValue(x.Value.DValue?.Value, x.Value.TargetIds.ToList()));
        }

        public void HideCreatedByInfo()
        {
            // Clears the base flag that controls the created and modified-by display.
            ShowCreatedModifiedBy = false;
        }

        public void UseCompactScrollbar()
        {
            SetUseCompactScrollBar = true;
        }
    }
}
