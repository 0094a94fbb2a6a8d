using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.CommonInfo
{
    /// <summary>
    /// The file migration dialog of an opened database (MigrateFilesInArchiveView): the files of
    /// one archive created within a time span and matching an extension mask, of the objects' all
    /// versions, actual versions or else previous versions, moved to another archive by the server. Submit starts the
    /// migration and closes the dialog; a failure is shown and the dialog stays.
    /// </summary>
    public class MigrateFilesInArchiveViewModel : PropertyChangedBase
    {
        private readonly IDatabaseContext _databaseContext;
        private readonly IDialogService _dialogService;
        private DFileArchiveRecordData _source;
        private DFileArchiveRecordData _target;

        public MigrateFilesInArchiveViewModel(IDatabaseContext databaseContext, IDialogService dialogService,
            IEnumerable<DFileArchiveRecordData> fileArchives, DFileArchiveRecordData source)
        {
            _databaseContext = databaseContext;
            _dialogService = dialogService;
            FileArchives = fileArchives.ToList();
            SubmitCommand = new DelegateCommand(Submit, () => Source != null && Target != null && Source.Id != Target.Id);
            Source = source;
            Target = FileArchives.FirstOrDefault(x => x.IsWritable && x.Id != source?.Id);
        }

        /// <summary>
        /// The dialog is done: true when the migration was started.
        /// </summary>
        public event EventHandler<bool> CloseRequested;

        public DelegateCommand SubmitCommand { get; }

        public List<DFileArchiveRecordData> FileArchives { get; }

        public DFileArchiveRecordData Source
        {
            get { return _source; }
            set
            {
                _source = value;
                NotifyOfPropertyChange(nameof(Source));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public DFileArchiveRecordData Target
        {
            get { return _target; }
            set
            {
                _target = value;
                NotifyOfPropertyChange(nameof(Target));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime From { get; set; } = DateTime.Today.AddMonths(-1);

        public DateTime To { get; set; } = DateTime.Today.AddDays(1);

        /// <summary>
        /// The files of all the objects' versions (Actual is then not looked at).
        /// </summary>
        public bool All { get; set; }

        /// <summary>
        /// The files of the objects' actual versions; with neither, of their previous versions.
        /// </summary>
        public bool Actual { get; set; }

        public string ExtensionMask { get; set; } = "*.*";

        private void Submit()
        {
            try
            {
                _databaseContext.StartFileArchiveMigration(Source.Id, Target.Id, From.ToUniversalTime(), To.ToUniversalTime(), All, Actual, ExtensionMask);
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
                return;
            }
            CloseRequested?.Invoke(this, true);
        }
    }
}
