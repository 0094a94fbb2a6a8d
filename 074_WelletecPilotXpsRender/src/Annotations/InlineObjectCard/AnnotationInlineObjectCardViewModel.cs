/*
 * Drives inline editing of one annotation. It works on a copy of the annotation, an attribute card
 * obtained from the annotation proxy, a list of the annotation's markups and a toolbar of
 * markup-type toggles where at most one is checked. One public constructor clones an existing
 * annotation and the other builds a new one for the current user. Both chain to a private
 * constructor, which creates the save and cancel commands and fills the toolbar before the
 * annotation exists. Saving validates the card, copies its values onto the copy, stamps the markup
 * versions, hands the copy to the commands helper and raises ExitEditMode; canceling raises the
 * same event without saving. Render-mode changes must be reported through OnRenderModeChanged so
 * the text-decoration toggle's availability is checked again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using Resources = Welletec.Pilot.XpsRender.Properties.Resources;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public class AnnotationInlineObjectCardViewModel : PropertyChangedBase, ITypeIconProvider,
        IMarkupsToolbarHost
    {
        private readonly IAnnotationProxy _annotationProxy;
        private readonly IAnnotationCommands _annotationCommands;
        private readonly AnnotationCommandsHelper _commandsHelper;
        /// <summary>
        /// Annotation being edited: the result of Clone for an existing annotation, or a freshly
        /// built one for a new annotation. It reaches the commands helper only in
        /// SaveAnnotationEdit.
        /// </summary>
        private readonly AnnotationContainerWithAttributes _annotationToEdit;
        /// <summary>
        /// True only when the new-annotation constructor ran; its negation is passed to
        /// GetObjectCard.
        /// </summary>
        private readonly bool _isNewAnnotation;
        /// <summary>
        /// Backs HasEditAccess and HasMarkupsEditAccess. A new annotation gets
        /// FullAnnotationAccess; an existing one gets AnnotationAccess built over the copy and the
        /// proxy.
        /// </summary>
        private readonly IAnnotationAccess _annotationAccess;

        private IObjectCard _objectCard;
        private readonly DelegateCommand _saveAnnotationEditCommand;
        private readonly DelegateCommand _cancelAnnotationEditCommand;
        /// <summary>
        /// One toggle per toolbar button, in toolbar order. ToggleMarkupType keeps at most one of
        /// them checked, and the checked one defines SelectedMarkupType.
        /// </summary>
        private List<IMarkupTypeToggleCommand> _markupModeCommands;

        public event EventHandler<AnnotationInlineObjectCardExitEditModeEventArgs> ExitEditMode;
        public event EventHandler<EventArgs> SelectedMarkupCommandTypeChanged;

        /// <summary>
        /// Edits an existing annotation through its clone. Access must be assigned before
        /// CreateAnnotationObjectCard, because the card request reads HasEditAccess. The markup
        /// list is supplied by the caller rather than built here.
        /// </summary>
        public AnnotationInlineObjectCardViewModel(IAnnotationProxy annotationProxy, IAnnotationCommands annotationCommands,
            AnnotationCommandsHelper commandsHelper,
            AnnotationContainerWithAttributes annotationToEdit, AnnotationMarkupsListViewModel annotationToEditMarkupsList, byte[] annotationTypeIcon, string annotationTypeTitle)
            : this(annotationProxy, annotationCommands, commandsHelper)
        {
            _annotationToEdit = annotationToEdit.Clone();
            _isNewAnnotation = false;
            TypeIcon = annotationTypeIcon;
            TypeTitle = annotationTypeTitle;
            _annotationAccess = new AnnotationAccess(_annotationToEdit, _annotationProxy);
            CreateAnnotationObjectCard();
            Markups = annotationToEditMarkupsList;
        }

        /// <summary>
        /// Starts a new annotation of the given type. Its page is the proxy's user mark, its author
        /// is the current user, its creation time is in UTC, and it has no attributes or markups.
        /// It gets full access and a markup list built from the new annotation.
        /// </summary>
        public AnnotationInlineObjectCardViewModel(IAnnotationProxy annotationProxy, IAnnotationCommands annotationCommands,
            IMarkupsListSelectionHost markupsListSelectionHost, AnnotationCommandsHelper commandsHelper, RemarkTypeProxy newAnnotationType)
            : this(annotationProxy, annotationCommands, commandsHelper)
        {
            // Создаём новую аннотацию для последующего редактирования
            _annotationToEdit = new AnnotationContainerWithAttributes(
                id: Guid.NewGuid(),
                typeId: newAnnotationType.TypeId,
                page: _annotationProxy.GetUserMark(),
                attributes: null,
                markups: null)
            {
                Author = _annotationProxy.GetUserName(), 
                CreatedDate = DateTime.Now.ToUniversalTime()
            };
            _isNewAnnotation = true;
            TypeIcon = newAnnotationType.Icon;
            TypeTitle = newAnnotationType.TypeTitle;
            _annotationAccess = new FullAnnotationAccess();
            CreateAnnotationObjectCard();
            Markups = new AnnotationMarkupsListViewModel(markupsListSelectionHost, _annotationToEdit);
        }

        /// <summary>
        /// Runs before either public constructor body, so the toolbar is built while
        /// _annotationToEdit is still null. The save command is gated by CanSaveChanges; cancel has
        /// no gate and always exits with isCanceled true.
        /// </summary>
        private AnnotationInlineObjectCardViewModel(IAnnotationProxy annotationProxy, IAnnotationCommands annotationCommands,
            AnnotationCommandsHelper commandsHelper)
        {
            _annotationProxy = annotationProxy;
            _annotationCommands = annotationCommands;
            _commandsHelper = commandsHelper;

            _saveAnnotationEditCommand = new DelegateCommand(SaveAnnotationEdit, CanSaveChanges);
            _cancelAnnotationEditCommand =
                new DelegateCommand(() => { RaiseExitEditMode(isCanceled: true); });

            PopulateMarkupsToolbar();
        }

        public ObservableCollection<IToolbarItem> MarkupsToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        public AnnotationContainerWithAttributes Annotation
        {
            get { return _annotationToEdit; }
        }

        public byte[] TypeIcon { get; }
        public string TypeTitle { get; }
        public ICommand SaveAnnotationEditCommand
        {
            get { return _saveAnnotationEditCommand; }
        }

        public ICommand CancelAnnotationEditCommand
        {
            get { return _cancelAnnotationEditCommand; }
        }

        /// <summary>
        /// Объект-визуализация для редактирования списка атрибутов.
        /// </summary>
        public IObjectCard ObjectCard
        {
            get { return _objectCard; }
            set
            {
                // Moves the validity subscription from the old card to the new one, so only the
                // current card drives the save command. A null card is allowed and leaves nothing
                // subscribed.
                if (_objectCard != null)
                {
                    _objectCard.IsValidInputChanged -= ObjectCardOnIsValidInputChanged;
                }

                _objectCard = value;

                if (_objectCard != null)
                {
                    _objectCard.IsValidInputChanged += ObjectCardOnIsValidInputChanged;
                }

                // Replacing the card changes what CanSaveChanges returns, so the save command is
                // refreshed even though no card event fired.
                ObjectCardOnIsValidInputChanged(null, null);
                NotifyOfPropertyChange();
            }
        }

        public AnnotationMarkupsListViewModel Markups { get; }

        /// <summary>
        /// Null when no toggle is checked.
        /// </summary>
        public MarkupCommandType? SelectedMarkupType => _markupModeCommands?.FirstOrDefault(x => x.IsChecked)?.MarkupType;

        public bool HasEditAccess => _annotationAccess.CanEditObject();
        public bool HasMarkupsEditAccess => _annotationAccess.CanEditPlacement();

        private bool HasUnsavedChanges
        {
            get { return ObjectCard.IsDataChanged || ObjectCard.IsCardUpdated; }
        }

        /// <summary>
        /// Создает новую разметку с указанными параметрами и добавить её в список разметок текущей аннотации
        /// </summary>
        /// <param name="addedPathEventArgs"></param>
        public void CreateNewMarkup(AddedPathEventArgs addedPathEventArgs = null)
        {
            // Without a checked markup type there is nothing to create. A missing path becomes an
            // empty AddedPathEventArgs, as when the text-decoration toggle creates a markup
            // directly; the palette is the one saved for this annotation's type.
            if (!SelectedMarkupType.HasValue)
                return;
            var newMarkupEventArgs = new NewMarkupEventArgs(_annotationToEdit, SelectedMarkupType.Value,
                _annotationCommands.GetSavedMarkupPalette(_annotationToEdit.TypeId), addedPathEventArgs ?? new AddedPathEventArgs());
            var newMarkupContainer = _annotationCommands.CreateNewMarkup(newMarkupEventArgs);
            // A null container from the commands leaves the list unchanged.
            if (newMarkupContainer == null)
                return;
            Markups.AddNewMarkup(newMarkupContainer);
        }

        /// <summary>
        /// Удаляет указанную разметку из списка разметок текущей аннотации и убирает её графическое отображение на странице
        /// </summary>
        /// <param name="markup"></param>
        public void DeleteMarkup(AnnotationContainer markup)
        {
            // Deleting requires the right to edit placement; without it the call does nothing.
            if (!HasMarkupsEditAccess) 
                return;

            _annotationCommands.DeleteMarkup(_annotationToEdit, markup, Markups);
        }

        public void UncheckSelectedMarkupTypeButton()
        {
            // Only the first checked toggle is cleared; when none is checked nothing happens.
            var selectedMarkup = _markupModeCommands.FirstOrDefault(x => x.IsChecked);
            if (selectedMarkup != null)
                selectedMarkup.IsChecked = false;
        }

        /// <summary>
        /// Заменяет разметку в аннотации новой и обновляет информацию о разметке на панели атрибутов
        /// </summary>
        /// <param name="markup"></param>
        public bool ApplyChangedMarkup(AnnotationContainer markup)
        {
            // Updates both the annotation copy and the list item whose Id matches; a missing item
            // is skipped, and the result is always true.
            _annotationToEdit.UpdateMarkup(markup);
            var markupItem = Markups.Items.FirstOrDefault(x => x.Id == markup.Id);
            markupItem?.Update(markup);
            return true;
        }

        /// <summary>
        /// Предотвращает потерю изменений при открытии новой аннотации или данных (при наличии не сохранённых изменений спрашивает пользователя как
        /// поступить с ними).
        /// </summary>
        public void PreventChangesLost(Action bringIntoView)
        {
            // The order of checks matters. With no changes nothing is asked. With invalid input
            // the editor stays open for correction. Otherwise the card is brought into view before
            // the confirmation dialog.
            if (!HasUnsavedChanges)
            {
                return;
            }

            if (!CanSaveChanges())
            {
                // если данные некорректны, то пользователю придётся их ввести
                return;
            }

            bringIntoView?.Invoke();

            // Confirming saves, and SaveAnnotationEdit validates again, so editing stays open if
            // that check fails. Declining discards the edits by exiting with isCanceled true.
            if (_annotationProxy.ShowSaveConfirmationDialog())
            {
                SaveAnnotationEdit();
            }
            else
            {
                RaiseExitEditMode(isCanceled: true);
            }
        }

        public void OnRenderModeChanged()
        {
            // CanExecute for the TextDecoration toggle depends on the viewer's render mode, so
            // every toggle is queried again when the mode changes.
            foreach (var command in _markupModeCommands)
            {
                command.RaiseCanExecuteChanged();
            }
        }
        #region Events handlers


        private void CreateAnnotationObjectCard()
        {
            // The result is cast with as, so a card of any other type becomes null, which keeps
            // saving disabled through CanSaveChanges. The third argument is the edit right; the
            // fourth is the negated new-annotation flag.
            ObjectCard =
                _annotationProxy.GetObjectCard(_annotationToEdit.Id, _annotationToEdit.TypeId, HasEditAccess, !_isNewAnnotation) as IObjectCard;
        }

        private void ObjectCardOnIsValidInputChanged(object sender, EventArgs e)
        {
            // Asks the save command to query CanSaveChanges again whenever the card's input
            // validity changes.
            _saveAnnotationEditCommand?.RaiseCanExecuteChanged();
        }

        private void SaveAnnotationEdit()
        {
            // The proxy validates again even though the command is already gated by IsValidInput.
            // On failure nothing is saved and the editor stays open.
            var isValidInput = _annotationProxy.ValidateAttributesBeforeSubmit(ObjectCard);
            if (!isValidInput)
                return;

            // The card is made read-only before its values are taken. Then every markup is
            // version-stamped, the copy is saved and edit mode ends as not canceled.
            ObjectCard.SetIsReadOnly(true);
            _annotationToEdit.Attributes = ObjectCard.Values;
            foreach (var item in _annotationToEdit.Markups)
            {
                // Each markup is stamped with the current builder version, or the zero date (0 ticks) if none is
                // reported.
                item.Version = _annotationProxy.CurrentBuilderVersion() ?? default(DateTime);
            }
            _commandsHelper.SaveAnnotation(_annotationToEdit);
            RaiseExitEditMode(isCanceled: false);
        }

        private bool CanSaveChanges()
        {
            // Saving needs all three: edit rights, a card, and valid input on that card. After
            // exit the card is null, so saving stays disabled.
            return HasEditAccess && ObjectCard != null && ObjectCard.IsValidInput;
        }

        #endregion Events handlers

        private void RaiseExitEditMode(bool isCanceled)
        {
            // Clearing the card first also removes its validity handler and disables saving before
            // listeners react to the event.
            ObjectCard = null; // освобождаем ссылку на интерфейсы атрибутов, которые заблокированы (как на редактирование, так и на чтение) при попытке повторного открытия карточки объекта
            ExitEditMode?.Invoke(this, new AnnotationInlineObjectCardExitEditModeEventArgs(_annotationToEdit.Id, isCanceled));
        }

        private void PopulateMarkupsToolbar()
        {
            // Rebuilds the toggle list and toolbar from scratch. Button order and separators set
            // the layout: point and ink, text decoration, line and arrow, then rectangle, ellipse,
            // polyline and cloud. Highlight, Underline, StrikeOut and Polygon have resources but
            // get no button here.
            _markupModeCommands = new List<IMarkupTypeToggleCommand>();
            MarkupsToolbarItems.Clear();
            var builder = new ToolbarBuilder(MarkupsToolbarItems);

            AddMarkupTypeButton(builder, MarkupCommandType.Point);
            AddMarkupTypeButton(builder, MarkupCommandType.Ink);
            builder.AddSeparator();

            AddMarkupTypeButton(builder, MarkupCommandType.TextDecoration);
            builder.AddSeparator();

            AddMarkupTypeButton(builder, MarkupCommandType.Line);
            AddMarkupTypeButton(builder, MarkupCommandType.Arrow);
            builder.AddSeparator();

            AddMarkupTypeButton(builder, MarkupCommandType.Rectangle);
            AddMarkupTypeButton(builder, MarkupCommandType.Ellipse);
            AddMarkupTypeButton(builder, MarkupCommandType.Polyline);
            AddMarkupTypeButton(builder, MarkupCommandType.Cloud);
        }

        public void ToggleMarkupType(MarkupCommandType commandType)
        {
            // Lets callers select a type as if its button were clicked; a type without a button is
            // ignored. IsChecked is set first so the shared handler takes its checked path.
            var command = _markupModeCommands.FirstOrDefault(x => x.MarkupType == commandType);
            if (command == null)
                return;

            command.IsChecked = true;
            ToggleMarkupType(command);
        }

        private void ToggleMarkupType(IToggleDelegateCommand command)
        {
            // An unchecked toggle only refreshes SelectedMarkupType, which may now be null.
            if (!command.IsChecked)
            {
                NotifyOfPropertyChange(nameof(SelectedMarkupType));
                return;
            }

            // Keeps a single checked toggle by clearing all the others, then announces the new
            // selected type.
            _markupModeCommands.Where(x => x != command).ForEach(x => { x.IsChecked = false; });
            NotifyOfPropertyChange(nameof(SelectedMarkupType));

            SelectedMarkupCommandTypeChanged?.Invoke(this, EventArgs.Empty);

            // Choosing text decoration immediately creates a markup with empty path arguments.
            if (SelectedMarkupType == MarkupCommandType.TextDecoration)
                CreateNewMarkup();
        }
       
        private void AddMarkupTypeButton(ToolbarBuilder builder, MarkupCommandType markupType)
        {
            var resources = GetMarkupResources(markupType);
            // The lambda captures this button's markupType. Every type except TextDecoration can
            // always toggle; TextDecoration can toggle only while the document viewer is in Turbo
            // render mode.
            Func<bool> canToggleMarkupType = () => markupType != MarkupCommandType.TextDecoration ||
                                      _commandsHelper.ViewModel.DocumentViewer.RenderMode == RenderMode.Turbo;
            var command = new MarkupTypeToggleCommand(markupType, ToggleMarkupType, canToggleMarkupType)
            {
                Icon = resources.icon,
                Caption = resources.caption
            };

            _markupModeCommands.Add(command);
            // The item key is the enum name with a prefix, so Line gives tbiMarkupLine. The
            // caption stays on the command but is hidden on the button.
            builder.AddToggleItem($"tbiMarkup{markupType}")
                .WithStateCommand(command)
                .WithShowCaption(false);
        }

        public static (ImageSource icon, string caption) GetMarkupResources(MarkupCommandType markupType)
        {
            // Polyline and Polygon share one icon and caption. Any type not listed throws
            // ArgumentException, so a new enum member needs a case here before it can get a
            // button.
            switch (markupType)
            {
                case MarkupCommandType.Point:
                    return (Icons.Instance.MarkupPointIcon, Resources.MarkupPointCaption);
                case MarkupCommandType.Ink:
                    return (Icons.Instance.MarkupIncIcon, Resources.MarkupIncCaption);
                case MarkupCommandType.TextDecoration:
                    return (Icons.Instance.MarkupTextDecorationIcon, Resources.MarkupTextDecorationCaption);
                case MarkupCommandType.Highlight:
                    return (Icons.Instance.MarkupTextHighLightIcon, Resources.MarkupTextHighLightCaption);
                case MarkupCommandType.Underline:
                    return (Icons.Instance.MarkupTextUnderlineIcon, Resources.MarkupTextUnderlineCaption);
                case MarkupCommandType.StrikeOut:
                    return (Icons.Instance.MarkupTextStrikeoutIcon, Resources.MarkupTextStrikeoutCaption);
                case MarkupCommandType.Line:
                    return (Icons.Instance.MarkupLineIcon, Resources.MarkupLineCaption);
                case MarkupCommandType.Arrow:
                    return (Icons.Instance.MarkupArrowIcon, Resources.MarkupArrowCaption);
                case MarkupCommandType.Rectangle:
                    return (Icons.Instance.MarkupRectangleIcon, Resources.MarkupRectangleCaption);
                case MarkupCommandType.Ellipse:
                    return (Icons.Instance.MarkupEllipseIcon, Resources.MarkupEllipseCaption);
                case MarkupCommandType.Polyline:
                case MarkupCommandType.Polygon:
                    return (Icons.Instance.MarkupPolylineIcon, Resources.MarkupPolylineCaption);
                case MarkupCommandType.Cloud:
                    return (Icons.Instance.MarkupCloudIcon, Resources.MarkupCloudCaption);
                default:
                    throw new ArgumentException($"Unknown markup type: {markupType}");
            }
        }
    }
}
