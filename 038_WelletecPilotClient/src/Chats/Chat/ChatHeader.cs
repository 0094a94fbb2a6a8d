/*
 * Shows a chat's header: a title and type icon that raise change notifications, plus an optional
 * navigate command. ObjectChatHeader fills these from one repository object, loaded by id through
 * an ObjectsLoader on the UI dispatcher. It subscribes to repository changes for that id, and each
 * change notification reloads the object through the same handler, so the header stays current.
 * Navigation opens the object through the context's navigation provider.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using DelegateCommand = Microsoft.Practices.Prism.Commands.DelegateCommand;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    /// Base for chat headers; subclasses supply the data and may override NavigateCommand.
    /// </summary>
    public abstract class ChatHeader : PropertyChangedBase
    {
        protected readonly IViewModelContext _viewModelContext;
        private string _title;
        private ImageSource _typeIcon;

        protected ChatHeader(IViewModelContext viewModelContext)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }

            _viewModelContext = viewModelContext;
        }

        public string Title
        {
            get { return _title; }
            // Raises the change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public ImageSource TypeIcon
        {
            get { return _typeIcon; }
            set
            {
                _typeIcon = value;
                NotifyOfPropertyChange(nameof(TypeIcon));
            }
        }

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual ICommand NavigateCommand => null;

        protected virtual void Invalidate()
        {
        }
    }

    public class ObjectChatHeader : ChatHeader, IObjectsListener, IDispatchingListener
    {
        private readonly Guid _objectId;
        /// <summary>
        /// Created once in the constructor and reused for every later reload.
        /// </summary>
        private ObjectsLoader _loader;

        private ImageSource _stateIcon;
        private readonly DelegateCommand _navigateCommand;

        public ObjectChatHeader(IViewModelContext viewModelContext, Guid objectId) : base(viewModelContext)
        {
            _objectId = objectId;
            var repository = viewModelContext.Context.GetRepository();
            // Loads at low priority and delivers results on the UI thread dispatcher, so the
            // handler can set bound properties directly.
            _loader = new ObjectsLoader(repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Low);
            _loader.Load(new[] { objectId }, ObjectLoadedHandler);

            _navigateCommand = new DelegateCommand(Navigate);
            // Subscribes only after the first load has been started; later changes to this id come
            // back through Notify.
            repository.Subscribe(new[] { objectId }, this);
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;
        public ImageSource StateIcon
        {
            get { return _stateIcon; }
            set
            {
                _stateIcon = value;
                NotifyOfPropertyChange(nameof(StateIcon));
            }
        }

        public override ICommand NavigateCommand => _navigateCommand;

        /// <summary>
        /// Takes the result of the first load and of each reload; results for other ids are
        /// ignored.
        /// </summary>
        private void ObjectLoadedHandler(System.Collections.Generic.IEnumerable<IObject> objects)
        {
            var obj = objects.FirstOrDefault(x => x.Id == _objectId);
            if (obj == null) return;

            Title = obj.Title;

            if (obj.IsProjectFile())
            {
                var file = ProjectFileSelector.GetProjectBodyFile(obj.ActualFileSnapshot.Files);
                // If there is no body file, Title is already set but TypeIcon keeps its previous
                // value.
                if (file == null) return;

                var fileTypeDescription = FileTypeDescription.GetFileTypeDescription(file.Name);
                TypeIcon = fileTypeDescription.Icon;
            }
            else
            {
                var repository = _viewModelContext.Context.GetRepository();
                // Other objects get an icon from their type and the repository's current metadata
                // version.
                TypeIcon = TypeIconConverter.Convert(obj.Type, repository.GetMetadataVersion());
            }
        }

        private void Navigate()
        {
            _viewModelContext.Context.GetNavigationProvider().ShowObject(_objectId);
        }

        public void Notify(System.Collections.Generic.IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Reloads whatever ids the repository reports and lets the handler pick out this
            // header's object.
            _loader.Load(ids, ObjectLoadedHandler);
        }
    }
}
