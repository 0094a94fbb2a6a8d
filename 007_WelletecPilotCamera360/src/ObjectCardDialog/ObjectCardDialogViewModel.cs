/*
 * Backs a dialog that shows one object's attribute card and writes the edited values back. The
 * constructor asks the card provider for a control bound to the edited object, read-only if
 * requested. The save command then copies every value the card reports into that object through
 * the modifier and applies all the changes in one batch.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Camera360.ObjectCardDialog
{
    class ObjectCardDialogViewModel : INotifyPropertyChanged
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectCardControlProvider _cardControlProvider;
        private readonly IObjectModifier _modifier;
        private ObjectCardControl _objectCardControl;
        private readonly ActionCommand _saveCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand SaveCommand => _saveCommand;

        public Guid EditedObjectId { get; set; }

        public ObjectCardControl ObjectCardControl
        {
            get => _objectCardControl;
            set
            {
                _objectCardControl = value;
                OnPropertyChanged(nameof(ObjectCardControl));
            }
        }

        public ObjectCardDialogViewModel(IObjectsRepository repository, IObjectCardControlProvider cardControlProvider, IObjectModifier modifier, Guid editedObjectId, bool isReadOnly)
        {
            _repository = repository;
            _cardControlProvider = cardControlProvider;
            _modifier = modifier;
            EditedObjectId = editedObjectId;
            // The card is built once, here; setting ObjectCardControl later raises
            // PropertyChanged, and Save reads from whichever control is current.
            ObjectCardControl = cardControlProvider.GetObjectCardControl(editedObjectId, isReadOnly);
            ObjectCardControl.Interaction.UseCompactScrollbar();
            // The command parameter is ignored, so any binding parameter has no effect on saving.
            _saveCommand = new ActionCommand((p) => Save());
        }

        private void Save()
        {
            // Every value the card reports is written, whether the user changed it or not, using
            // the attribute key and the card's raw value.
            foreach (var attribute in _objectCardControl.Interaction.GetValues())
            {
                _modifier.EditById(EditedObjectId).SetAttributeAsObject(attribute.Key, attribute.Value.Value);
            }
            // Edits queued by EditById are only persisted by this single Apply, so a failure
            // part-way through the loop leaves nothing committed.
            _modifier.Apply();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
