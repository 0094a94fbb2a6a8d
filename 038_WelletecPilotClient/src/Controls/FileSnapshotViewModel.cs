/*
 * Builds a bindable view model for one file snapshot of an object, exposing its creator, reason,
 * dates, files, signing progress and optional user state. The constructor copies the snapshot's
 * fields, and resolves the creator name and the user state of the first XPS- or PDF-like file
 * through the projections repository. CalcAnnotationIndicatorStateForSnapshot loads the object's
 * remark folders asynchronously and marks the snapshot once a remark's version date equals its
 * creation time. CopyAnnotations lazily builds a copy handler keyed to this snapshot's date and
 * copies annotations onto the object's actual snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    public class FileSnapshotViewModel : PropertyChangedBase
    {
        private bool _isChecked;
        private Xps.Annotations.AnnotationCopyHandler _copyHandler;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly IContext _context;
        private readonly IObject _obj;
        private readonly IConnectionListener _connectionListener;
        private AnnotationsIndicator.AnnotationIndicatorState _state;
        private readonly IReadOnlyList<INFile> _files;

        /// <summary>
        /// Fixed day/month/year and 24-hour pattern used by GetDateModifyed, independent of the
        /// current culture.
        /// </summary>
        public static string SnapshotDateFormat => "dd/MM/yyyy HH:mm";

        public FileSnapshotViewModel(
            IObjectVersionsManager objectVersionsManager,
            INFilesSnapshot snapshot,
            IProjectionsRepository repository,
            IContext context,
            IContextThreadDispatcher dispatcher,
            IObject obj,
            string groupId,
            IConnectionListener connectionListener,
            bool isActual = false, 
            IList<DelegateCommand<object>> popupCommands = null)
        {
            _dispatcher = dispatcher;
            _repository = repository;
            _context = context;
            _obj = obj;
            _connectionListener = connectionListener;
            ObjectVersionsManager = objectVersionsManager;
            Creator = repository.GetPerson(snapshot.CreatorId).ActualName();
            Reason = snapshot.Reason;
            DateUtc = snapshot.Created;
            GroupName = groupId;
            Files = snapshot.Files;
            IsActual = isActual;
            IsDeleted = snapshot.IsDeleted;
            _files = snapshot.Files;
            // Only the first file whose name looks like XPS or PDF supplies the state; if none
            // matches or its StateId is null, FileUserState stays null.
            var stateId = Files.FirstOrDefault(x => x.Name.IsXpsOrPdfAlike())?.StateId;
            if (stateId.HasValue)
            {
                var state = _repository.GetUserState(stateId.Value);
                // An empty user state also leaves FileUserState null, so bindings must handle a
                // missing item.
                if (!state.IsEmptyState())
                {
                    FileUserState = new UserStateItem(state, popupCommands, repository.GetMetadataVersion());
                    FileUserState.EnablePopupCommands = true;
                }
            }
        }

        #region Properties

        public string GroupName { get; }

        /// <summary>
        /// Starts at 1 and raises no change notification, so a value set after binding is not
        /// pushed to the view.
        /// </summary>
        private int _number = 1;

        public int Number
        {
            get => _number;
            set => _number = value;
        }

        /// <summary>
        /// DateUtc keeps the snapshot's stored time; Date converts it to local time on every read
        /// for display.
        /// </summary>
        public DateTime Date => DateUtc.ToLocalTime();
        public DateTime DateUtc { get; }

        public string Creator { get; }

        public string Reason { get; }

        public AnnotationsIndicator.AnnotationIndicatorState VersionIndicatorState
        {
            get => _state;
            set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(VersionIndicatorState));
            }
        }

        /// <summary>
        /// Callers cannot await this method; the result arrives only through the
        /// VersionIndicatorState setter and its change notification.
        /// </summary>
        public async void CalcAnnotationIndicatorStateForSnapshot()
        {
            // A non-actual snapshot that is already marked skips the reload, while the actual
            // snapshot is rechecked on every call; the state is never reset here.
            if (!IsActual && _state == AnnotationsIndicator.AnnotationIndicatorState.HasAnnotations)
                return;

            var asyncLoad = new AsyncObjectLoader(_repository, _connectionListener,
                priority: OperationPriority.Low);
            var folderType = _repository.GetType("doc_remarksFolder");
            // Only direct children whose type is the remarks folder type are loaded, one at a
            // time, at low priority.
            var childrenId = _obj.Children.Where(x => x.TypeId == folderType.Id)
                .Select(x => x.ObjectId);

            foreach (var childId in childrenId)
            {
                var remarkObj = await asyncLoad.LoadAsync(childId);
                var dateAttribute = remarkObj.GetRemarksVersionAttributeUtc();
                // The remark's version attribute must equal the snapshot creation time exactly;
                // the first match sets the indicator and stops the loop.
                if (dateAttribute.HasValue && dateAttribute.Value == DateUtc)
                {
                    VersionIndicatorState = AnnotationsIndicator.AnnotationIndicatorState.HasAnnotations;
                    return;
                }
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsActual { get; }
        public bool IsDeleted { get; }

        /// <summary>
        /// Recomputed from the snapshot's files on each read, with no change notification.
        /// </summary>
        public AgreementProgress AgreementProgress => Signature.SignatureProgressCalculator.CalculateProcess(_files);
        public Signature.SigningProgressKind SigningProgressKind => 
            Signature.SignatureProgressCalculator.GetProgressKind(_files, _repository.CurrentPerson().Positions);

        public IEnumerable<INFile> Files { get; }

        public IObjectVersionsManager ObjectVersionsManager { get; }
        public UserStateItem FileUserState { get; }

        #endregion

        public string GetDateModifyed()
        {
            return Date.ToString(SnapshotDateFormat);
        }
        
        internal void CopyAnnotations()
        {
            // The handler is created on first use and then reused, always tied to this snapshot's
            // DateUtc as the source version.
            if (_copyHandler == null)
            {
                var repository = _context.GetRepository();
                var checker = new Xps.Signature.AccessChecker(repository, _dispatcher, _obj);
                _copyHandler = new Xps.Annotations.AnnotationCopyHandler(DateUtc, repository, _obj.Source, checker, _dispatcher);
            }
            // Annotations are copied toward the creation time of the object's current actual
            // snapshot.
            _copyHandler.Copy(_obj.ActualFileSnapshot.Created);
        }

        public override string ToString()
        {
            // The "g" pattern follows the current culture's short date and time, unlike
            // SnapshotDateFormat.
            return Date.ToString("g") + " • " + Reason;
        }
    }
}
