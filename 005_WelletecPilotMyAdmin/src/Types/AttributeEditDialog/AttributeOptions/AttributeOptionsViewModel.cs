/*
 * Holds the state shared by every attribute options panel and leaves the configuration text of
 * each attribute kind to derived classes. The two flags are plain bindable properties.
 * OptionsChanged is raised only when a derived class calls RaiseOptionsChanged, so listeners hear
 * about configuration changes and not about flag changes.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions
{
    /// <summary>
    /// The options panel of an attribute kind: its configuration text, whether it is valid, and
    /// whether the attribute is obligatory and shown in the list view; a change raises OptionsChanged.
    /// </summary>
    public abstract class AttributeOptionsViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Protected so derived panels can read the database, show dialogs and look at the type
        /// they belong to.
        /// </summary>
        protected readonly IDatabaseContext _databaseContext;
        protected readonly IDialogService _dialogService;
        protected readonly MType _type;
        private bool _isObligatory;
        private bool _showInListView;

        protected AttributeOptionsViewModel(IDatabaseContext databaseContext, IDialogService dialogService, MType type,
            bool isObligatory, bool showInListView)
        {
            _databaseContext = databaseContext;
            _dialogService = dialogService;
            _type = type;
            _isObligatory = isObligatory;
            _showInListView = showInListView;
        }

        public event EventHandler OptionsChanged;

        public abstract string Configuration { get; set; }

        /// <summary>
        /// A derived panel overrides this when its configuration can be incomplete; the base has no
        /// rule to check.
        /// </summary>
        public virtual bool IsValid => true;

        public bool IsObligatory
        {
            get => _isObligatory;
            // Notifies on every assignment, even when the value is the same, and does not raise
            // OptionsChanged.
            set
            {
                _isObligatory = value;
                NotifyOfPropertyChange(nameof(IsObligatory));
            }
        }

        public bool ShowInListView
        {
            get => _showInListView;
            set
            {
                _showInListView = value;
                NotifyOfPropertyChange(nameof(ShowInListView));
            }
        }

        /// <summary>
        /// Does nothing by default; a derived panel overrides it for work of its own.
        /// </summary>
        public virtual void Apply()
        {
        }

        protected void RaiseOptionsChanged()
        {
            // With no subscribers, the null-conditional call skips the invocation.
            OptionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
