/*
 * Wraps one INType as a checkable row that exposes its title, icon and id. Every toggle notifies
 * the validation handler, so the save command checks again whether it may run.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public class TypeView : PropertyChangedBase
    {
        private readonly IValidationErrorsHandler _validationErrorsHandler;
        private bool _isChecked;

        public INType Type { get; private set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                if (_validationErrorsHandler != null)
                    _validationErrorsHandler.OnErrorsChanged();
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public string Title => Type.Title;
        public byte[] Icon => Type.Icon;
        public int Id => Type.Id;

        internal TypeView(INType type, IValidationErrorsHandler validationErrorsHandler)
        {
            _validationErrorsHandler = validationErrorsHandler;
            Type = type;
            // Starts checked; because this goes through the setter, the handler is already
            // notified once during construction.
            IsChecked = true;
        }
    }
}
