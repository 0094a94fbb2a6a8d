/*
 * Represents one version entry of a BIM object in a version list. It is built from a FileVersion
 * snapshot and exposes display data plus two commands. The constructor copies the snapshot's
 * fields, starts an asynchronous lookup of the model part's display name, and wires commands to
 * open the source file location and to copy a link. Opening the location resolves the source file
 * through the repository and picks the snapshot matching this version. Clone builds a
 * snapshot-less copy for another group, and WithDisabled and WithVisible set a flag and return the
 * same instance for chaining.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using Welletec.Pilot.Theme;
using Icons=Welletec.Pilot.BimViewer.Controls.Themes.Icons;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
    public class ObjectVersionModel : PropertyChangedBase, IVersionModelCommandSource
    {
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DelegateCommand _openSourceFileLocationCommand;
        private readonly DelegateCommand _copyLinkCommand;
        private bool _isDisabled;
        private bool _canNavigate;
        private bool _isVisible = true;
        private string _modelPartName;
        private readonly IFile _file;
        private readonly Guid _sourceFileId;
        private readonly IClientInfo _clientInfo;

        public ObjectVersionModel(FileVersion snapshot, string groupName, ITabServiceProvider tabServiceProvider,
            IObjectsRepository repository, IContextThreadDispatcher dispatcher, IClientInfo clientInfo)
        {
            _tabServiceProvider = tabServiceProvider;
            _repository = repository;
            _dispatcher = dispatcher;
            _clientInfo = clientInfo;
            // Only Clone passes a null snapshot; it then fills these properties through its object
            // initializer, and no name lookup is started.
            if (snapshot != null)
            {
                Creator = snapshot.Creator.ActualName;
                DateUtc = snapshot.File.Created;
                Id = snapshot.File.Id;
                ModelPartId = snapshot.ModelPartId;
                IsRebuild = snapshot.IsRebuild;
                // The call is not awaited, so the constructor returns before the name arrives; the
                // ModelPartName setter raises a change notification so bindings update later.
                SetModelPartName(snapshot.ModelPartId);
                _file = snapshot.File;
                _sourceFileId = snapshot.SourceFileId;
            }
            GroupName = groupName;

            CanNavigate = true;
            // The can-execute delegate only checks for a source file id, so this command is
            // disabled for entries without one.
            _openSourceFileLocationCommand = new DelegateCommand(OpenSourceFileLocation, CanShowSourceFileLocation)
                {
                    Icon = Icons.Instance.OpenSourceFileLocationIcon,
                Caption = Properties.Resources.OpenVersionSourceFileLocationCommand
                };

            _copyLinkCommand = new DelegateCommand(CopyLink)
            {
                Icon = Welletec.Pilot.Theme.Icons.Instance.LinkToIcon,
                Caption = Properties.Resources.CopyLinkCommandCaption
            };

            // The entry acts as its own command source, so consumers reach the commands through
            // this property.
            VersionModelCommandSource = this;
        }

        public Guid Id { get; private set; }

        public string GroupName { get; }

        public string VersionIndexText { get; set; }

        /// <summary>
        /// DateUtc is converted to local time on every read; DateText formats it with the "g" short
        /// date and time pattern of the current culture.
        /// </summary>
        public DateTime Date => DateUtc.ToLocalTime();

        public string DateText => Date.ToString("g");

        public DateTime DateUtc { get; private set; }

        public string Creator { get; private set; }

        public bool IsRebuild { get; private set; }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                NotifyOfPropertyChange(nameof(IsDisabled));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public string ModelPartName
        {
            get { return _modelPartName; }
            set
            {
                _modelPartName = value;
                NotifyOfPropertyChange(nameof(ModelPartName));
            }
        }

        public Guid ModelPartId { get; private set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set
            {
                _canNavigate = value;
                NotifyOfPropertyChange(nameof(CanNavigate));
            }
        }

        public IVersionModelCommandSource VersionModelCommandSource { get; }

        public ICommand OpenSourceFileLocationCommand => _openSourceFileLocationCommand;

        public ICommand CopyLinkCommand => _copyLinkCommand;
        
        /// <summary>
        /// _file and _sourceFileId are not copied, so a clone's open-location command cannot
        /// execute. IsDisabled and IsVisible are not copied either, so a clone starts enabled and
        /// visible.
        /// </summary>
        public ObjectVersionModel Clone(Guid groupId)
        {
            return new ObjectVersionModel(null, groupId.ToString(), _tabServiceProvider, _repository, _dispatcher, _clientInfo)
            {
                Creator = Creator,
                DateUtc = DateUtc,
                ModelPartName = ModelPartName,
                Id = Id,
                ModelPartId = ModelPartId,
                IsRebuild = IsRebuild,
                CanNavigate = CanNavigate,
                VersionIndexText = VersionIndexText
            };
        }

        public ObjectVersionModel WithDisabled(bool flag)
        {
            IsDisabled = flag;
            return this;
        }

        public ObjectVersionModel WithVisible(bool flag)
        {
            IsVisible = flag;
            return this;
        }

        /// <summary>
        /// Does nothing when the repository or dispatcher is missing, and leaves the name unchanged
        /// when the object is not found.
        /// </summary>
        private async void SetModelPartName(Guid modelPartId)
        {
            if(_repository == null || _dispatcher == null)
                return;

            var modelpart = await _repository.GetObjectAsync(modelPartId, _dispatcher);
            if (modelpart != null)
                ModelPartName = modelpart.DisplayName;
        }

        /// <summary>
        /// Both the model part id and the source file id must be set; otherwise the command
        /// silently does nothing.
        /// </summary>
        private async void OpenSourceFileLocation()
        {
            if (ModelPartId == Guid.Empty)
            {
                return;
            }
            if (_sourceFileId == Guid.Empty)
            {
                return;
            }

            // With a matching snapshot the source file opens at that snapshot's Created time; with
            // no match it opens without a time.
            var versionSnapshot = await GetVersionSnapshot();
            if(versionSnapshot != null)
                _tabServiceProvider.ShowElement(_sourceFileId, versionSnapshot.Created);
            else
                _tabServiceProvider.ShowElement(_sourceFileId);
        }

        /// <summary>
        /// The link is built from ModelPartId and DateUtc, not from this version's Id, plus the
        /// client's connection string.
        /// </summary>
        public void CopyLink()
        {
            UriHelper.CopyVersionIdUri(ModelPartId, DateUtc, _clientInfo.ConnectionString);
        }

        /// <summary>
        /// Returns null when the repository cannot resolve the source file id.
        /// </summary>
        private async Task<IFilesSnapshot> GetVersionSnapshot()
        {
            var sourceFile = await _repository.GetObjectAsync(_sourceFileId, _dispatcher);
            if (sourceFile == null)
                return null;
            // Both sets of snapshots are searched, so a match is found whether the version is
            // older or is the current one; no match yields null. A .bm file's Accessed time holds
            // the Created time of its source snapshot.
            return sourceFile.PreviousFileSnapshots
                .Union(new[] {sourceFile.ActualFileSnapshot})
                .FirstOrDefault(filesSnapshot => filesSnapshot.Created.Equals(_file.Accessed));
        }

        /// <summary>
        /// Evaluated by the command to decide whether OpenSourceFileLocation can run; ModelPartId
        /// is checked only inside the action itself.
        /// </summary>
        private bool CanShowSourceFileLocation()
        {
            return _sourceFileId != Guid.Empty;
        }
    }
}
