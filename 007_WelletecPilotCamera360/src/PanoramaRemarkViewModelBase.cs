/*
 * Holds the view model for a remark pinned at a 3D point on a panorama, exposing its object card,
 * state badges and a context menu built from the remark's user-state attributes. Update and Edit
 * set the remark object or edit mode and then call ReloadObjectCard, which fetches a fresh card
 * for Id, recomputes state badges through GetStatesInfo and rebuilds MenuButtons. Save either
 * creates a new remark under the parent folder, with an annotation carrying the serialized
 * Position, or edits the existing one; it then copies the card values, applies and reloads. A menu
 * state transition writes the target state id and reloads the same way. Subclasses supply
 * CanDeleteRemark and may override Save and Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.SDK;
using SystemStates = Welletec.Pilot.DataClasses.SystemStates;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.Camera360
{
    internal abstract class PanoramaRemarkViewModelBase : PropertyChangedBase
    {
        protected readonly Panorama.ICameraRemarksModifier _modifier;
        protected readonly IObjectsRepository _repository;
        protected readonly IRemarksListUpdater _remarksListUpdater;
        protected readonly IObjectCardControlProvider _cardProvider;
        private readonly ITransitionManager _transitionManager;
        /// <summary>
        /// Starts with a map built from two nulls in the constructor; it is protected and not
        /// readonly, so derived classes can replace it.
        /// </summary>
        protected RemarkStickerColorMap _panoramaRemarkColorMap;
        /// <summary>
        /// Null until Update or Save assigns it; while null, Save creates a new remark instead of
        /// editing one, and GetStatesInfo yields no states or transitions.
        /// </summary>
        protected IDataObject _remarkObject;
        protected readonly IType _type;
        /// <summary>
        /// Id of the object loaded as the target folder when Save creates a new remark.
        /// </summary>
        private readonly Guid _parentId;

        private readonly DelegateCommand _deleteRemarkCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _cancelCommand;

        /// <summary>
        /// Raised only when IsVisible is set to true, never when hiding.
        /// </summary>
        public event EventHandler UpdateGeometry;

        private Point3D _position;
        private string _mark;
        private ObjectCardControl _objectCard;
        private bool _isSelected;
        private bool _isOpen;
        private bool _isEditMode;
        private bool _isReadOnly;
        private bool _isVisible;

        public ObservableCollection<IToolbarItem> MenuButtons { get; } = new ObservableCollection<IToolbarItem>();

        public ObservableCollection<UserStateItem> States { get; } = new ObservableCollection<UserStateItem>();

        protected PanoramaRemarkViewModelBase(Panorama.ICameraRemarksModifier modifier, IObjectsRepository repository,
            IRemarksListUpdater remarksListUpdater, IObjectCardControlProvider cardProvider,  ITransitionManager transitionManager,
            Guid parent, IType type)
        {
            _modifier = modifier;
            _repository = repository;
            _remarksListUpdater = remarksListUpdater;
            _parentId = parent;
            _type = type;
            _cardProvider = cardProvider;
            _isVisible = true;
            _transitionManager = transitionManager;
            _deleteRemarkCommand = new DelegateCommand(DeleteRemark, CanDeleteRemark) {Caption = Resources.DeleteString};
            _panoramaRemarkColorMap = new RemarkStickerColorMap(null, null);
            _cancelCommand = new DelegateCommand(Cancel);
            _saveCommand = new DelegateCommand(Save, CanSave);
        }

        public ICommand DeleteRemarkCommand => _deleteRemarkCommand;
        public ICommand SaveCommand => _saveCommand;
        public ICommand CancelCommand => _cancelCommand;

        /// <summary>
        /// Each read builds a new command, so the menu holds whatever instance existed when
        /// InvalidateMenu last ran.
        /// </summary>
        public ICommand EditCommand => new DelegateCommand(Edit, CanEdit) { Caption = Properties.Resources.Edit };

        public ICommand DeleteCommand => new DelegateCommand(DeleteRemark, CanDeleteRemark)
                                            { Caption = Resources.DeleteString };

        public ICommand SetNewStateCommand => new DelegateCommand<PanoramaRemarksStateTransitionCommandArg>(SetNewState);

        public RemarkStickerColorMap ColorMap => _panoramaRemarkColorMap;

        public Guid Id { get; protected set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // Closing is refused while the card reports an open child dialog, so the remark
                // stays open; this reads ObjectCard, so closing requires a card to be loaded.
                if (!value && ObjectCard.Interaction.GetIsChildDialogOpen())
                {
                   return;
                }

                _isOpen = value;
                NotifyOfPropertyChange(nameof(IsOpen));
            }
        }

        public Point3D Position
        {
            get => _position;
            set
            {
                _position = value;
                NotifyOfPropertyChange(nameof(Position));
            }
        }

        public string Mark
        {
            get => _mark;
            set
            {
                _mark = value;
                NotifyOfPropertyChange(nameof(Mark));
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                _isEditMode = value;
                NotifyOfPropertyChange(nameof(IsEditMode));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public ObjectCardControl ObjectCard
        {
            get => _objectCard;
            set
            {
                // Detaches from the previous card so it no longer triggers SaveCommand
                // re-evaluation after being replaced.
                if (_objectCard != null)
                {
                    _objectCard.Interaction.OnObjectCardUpdated -= ObjectCardOnIsValidInputChanged;
                }

                _objectCard = value;
                if (_objectCard != null)
                {
                    _objectCard.Interaction.OnObjectCardUpdated += ObjectCardOnIsValidInputChanged;
                }

                // Called directly so SaveCommand re-queries CanSave for the new card, including
                // when the card is set to null.
                ObjectCardOnIsValidInputChanged(null, null);

                NotifyOfPropertyChange(nameof(ObjectCard));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
                // Hiding only notifies; showing additionally raises UpdateGeometry below.
                if (!value)
                {
                    return;
                }

                //при делании Show, видимым элементам надо обновить геометрию, чтобы не отрисовываться по текущим старым координатам
                UpdateGeometry?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Save is enabled only when a card is loaded and it reports valid input.
        /// </summary>
        public bool CanSave()
        {
            return ObjectCard != null && ObjectCard.Interaction.GetIsValidInput();
        }

        /// <summary>
        /// Replaces the remark data and rebuilds the card, state badges and menu from it.
        /// </summary>
        public void Update(IDataObject remark)
        {
            _remarkObject = remark;
            ReloadObjectCard();
        }

        protected abstract bool CanDeleteRemark();

        protected virtual async void Save()
        {
            IObjectBuilder builder = null;
            // New remark: the annotation is built from this view model's Id, the type id, the
            // current person and the folder snapshot's creation time, and its Data holds the
            // serialized Position.
            if (_remarkObject == null)
            {
                var folder = await _repository.LoadObjectAsync(_parentId);
                var annotation = AnnotationCreator.CreateXpsAnnotationContainer(Id, _type.Id, "PointStickyNote", _repository.GetCurrentPerson(),
                    folder.ActualFileSnapshot.Created);

                var data = PanoramaRemarkSerializer.SerializeData(Position);
                annotation.Data = data;
                builder = await _modifier.CreateRemark(folder, "photo360_remarksFolder", _type, annotation);
            }
            else
            {
                builder = _modifier.EditRemark(_remarkObject.Id);
            }

            // The "annotation" key is skipped so card values never overwrite the annotation set
            // when the remark was created.
            foreach (var card in ObjectCard.Interaction.GetValues().Where(x => x.Key != "annotation"))
            {
                builder.SetAttributeAsObject(card.Key, card.Value.Value);
            }
            // Edit mode is cleared before reloading, so ReloadObjectCard requests a read-only card
            // for the saved object.
            _modifier.Apply();
            _remarkObject = builder.DataObject;
            IsEditMode = false;
            ReloadObjectCard();
        }

        protected virtual void Cancel()
        {
            IsEditMode = false;
        }

        protected void ReloadObjectCard()
        {
            // The card is read-only whenever the view model is not in edit mode.
            ObjectCard = _cardProvider.GetObjectCardControl(Id, !IsEditMode);
            // GetStatesInfo returns object, so the result is cast to the concrete info type here.
            var statesInfo = GetStatesInfo(_remarkObject) as PanoramaRemarksStatesInfo;
            InvalidateStates(statesInfo.States);
            InvalidateMenu(statesInfo.AvailableTransitions);
        }

        /// <summary>
        /// Builds Edit, then each attribute's transitions preceded by a separator, then a separator
        /// and Delete. Example: transitions for attributes A, A, B give Edit, separator, A1, A2,
        /// separator, B1, separator, Delete. Grouping only compares neighbours, so it depends on
        /// GetStatesInfo emitting transitions attribute by attribute.
        /// </summary>
        private void InvalidateMenu(IEnumerable<PanoramaRemarksStateTransitionCommandArg> availableTransitions)
        {
            MenuButtons.Clear();
            MenuButtons.Add(new ToolbarButtonItem("miGoToEditMode")
                .WithCommand(EditCommand));

            if (availableTransitions.Any())
            {
                var currentAttr = string.Empty;
                foreach (var transition in availableTransitions)
                {
                    // currentAttr starts empty, so the first transition gets a separator unless
                    // its attribute name is itself empty.
                    if(currentAttr != transition.AttrName)
                    {
                        currentAttr = transition.AttrName;
                        MenuButtons.Add(new ToolbarSeparator());
                    }
                    
                    MenuButtons.Add(new ToolbarButtonItem("mi" + transition.AttrName + "_" + transition.StateTo.Name)
                        .WithHeader("_" + transition.TransitionTitle)
                        .WithIcon(ByteImageConverter.Convert(transition.StateTo.Icon))
                        .WithCommand(SetNewStateCommand)
                        .WithCommandParameter(transition));
                }                    
            }

            MenuButtons.Add(new ToolbarSeparator());
            MenuButtons.Add(new ToolbarButtonItem("miDeleteAnnotation")
                .WithCommand(DeleteCommand));
        }

        /// <summary>
        /// Writes the target state id into the transition's attribute and commits; the menu offers
        /// transitions only when _remarkObject is set, since GetStatesInfo(null) returns none.
        /// </summary>
        private void SetNewState(PanoramaRemarksStateTransitionCommandArg transition)
        {
            _modifier.EditRemark(_remarkObject.Id)
                .SetAttributeAsObject(transition.AttrName, transition.StateTo.Id);
            _modifier.Apply();
            ReloadObjectCard();
        }

        /// <summary>
        /// Rebuilds the badges from scratch; a state whose colour is None gets no background brush.
        /// </summary>
        private void InvalidateStates(IEnumerable<IUserState> newStates)
        {
            States.Clear();
            foreach(var tag in newStates)
            {
                var state = new UserStateItem()
                {
                    Id = tag.Id,
                    Icon = ByteImageConverter.Convert(tag.Icon),
                    Title = tag.Title,
                    Background = tag.Color == UserStateColorNames.None ? null : new SolidColorBrush(GetColor(tag.Color))
                };

                States.Add(state);
            }
        }

        private static readonly UserStateColorSchemeFactory Factory = new UserStateColorSchemeFactory();

        /// <summary>
        /// Looks up the colour in the current theme's scheme, indexed by the enum's integer value,
        /// so a theme change is picked up on the next call.
        /// </summary>
        public static Color GetColor(UserStateColorNames color)
        {
            var theme = ColorScheme.GetCurrentTheme();
            return Factory.GetStateColorSheme(theme).GetColor((int)color);
        }

        private bool CanEdit() => !IsReadOnly;

        private void Edit()
        {
            if (IsReadOnly)
            {
                return;
            }

            IsEditMode = true;
            ReloadObjectCard();
        }

        private void ObjectCardOnIsValidInputChanged(object sender, EventArgs e)
        {
            _saveCommand.RaiseCanExecuteChanged();
        }

        private void DeleteRemark()
        {
            _modifier.DeleteRemark(Id);
        }

        /// <summary>
        /// Reads the remark's user-state attributes in DisplaySortOrder. For each attribute, the
        /// current value counts only if it is a Guid that matches a known user state other than
        /// TASK_NONE_STATE_ID. The attribute's transitions for the current person are kept only
        /// when they have a display name. A null remark yields an empty attribute list, so the loop
        /// never dereferences it.
        /// </summary>
        public object GetStatesInfo(IDataObject remark)
        {
            var stateAttrs = remark == null
                ? new List<IAttribute>()
                : remark.Type.Attributes
                    .Where(x => x.Type == AttributeType.UserState)
                    .OrderBy(x => x.DisplaySortOrder).ToList();
            var states = new List<IUserState>();
            var availableTransitions = new List<PanoramaRemarksStateTransitionCommandArg>();

            foreach (var attr in stateAttrs)
            {
                if (remark.Attributes.TryGetValue(attr.Name, out var value) && value is Guid)
                {
                    var state = _repository.GetUserStates().FirstOrDefault(x => x.Id == (Guid)value);
                    if (state != null && state.Id != SystemStates.TASK_NONE_STATE_ID)
                    {
                        states.Add(state);
                    }
                }

                foreach (var availableTransition in _transitionManager.GetAvailableTransitions(attr, remark.Attributes, _repository.GetCurrentPerson()))
                {
                    if (!string.IsNullOrEmpty(availableTransition.DisplayName))
                    {
                        // The target state is resolved by id from the repository's user states;
                        // FirstOrDefault gives null when no state matches.
                        var stateTo = _repository.GetUserStates().FirstOrDefault(x => x.Id == availableTransition.StateTo);
                        availableTransitions.Add(new PanoramaRemarksStateTransitionCommandArg() { TransitionTitle = availableTransition.DisplayName, StateTo = stateTo, AttrName = attr.Name });
                    }
                }
            }

            return new PanoramaRemarksStatesInfo(states, availableTransitions);
        }
    }

    public class UserStateItem : PropertyChangedBase
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public ImageSource Icon { get; set; }

        public SolidColorBrush Background { get; set; }
    }
}
