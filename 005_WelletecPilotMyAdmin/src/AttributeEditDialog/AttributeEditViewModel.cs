using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.AttributeEditDialog
{
    /// <summary>
    /// The attribute dialog of a type: the attribute edited (a new one joins the group of the
    /// attribute before it, as a string attribute), its configuration as text (the attribute
    /// options), and Accept, which the subclass turns into the type's change on the server. A
    /// failure of the change comes back to the caller of Accept, and the dialog stays.
    /// </summary>
    public abstract class AttributeEditViewModel : PropertyChangedBase
    {
        protected readonly IDatabaseContext _databaseContext;
        protected readonly IDialogService _dialogService;
        protected readonly MType _type;

        private string _configuration;

        protected AttributeEditViewModel(IDatabaseContext databaseContext, IDialogService dialogService, MType type,
            string previousAttributeGroupTitle)
        {
            _databaseContext = databaseContext;
            _dialogService = dialogService;
            _type = type;
            Attribute = new MAttribute { Type = MAttrType.String, GroupTitle = previousAttributeGroupTitle };
        }

        /// <summary>
        /// The dialog is done: true when the change was accepted.
        /// </summary>
        public event EventHandler<bool> CloseRequested;

        public MAttribute Attribute { get; }

        /// <summary>
        /// The attribute's options as XML; empty for none.
        /// </summary>
        public string Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
                NotifyOfPropertyChange(nameof(Configuration));
            }
        }

        public void Accept()
        {
            AcceptChanges();
        }

        protected abstract void AcceptChanges();

        protected void ApplyAttributeOptions()
        {
            Attribute.Configuration = string.IsNullOrWhiteSpace(Configuration) ? null : Configuration;
        }

        protected void CloseView(bool result)
        {
            CloseRequested?.Invoke(this, result);
        }
    }
}
