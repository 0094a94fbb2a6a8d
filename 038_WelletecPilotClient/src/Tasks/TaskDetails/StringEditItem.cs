using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// A text field of the task details (title, description): dirty once its value differs from the
    /// one shown first; each change calls back so the details can re-evaluate their commands.
    /// </summary>
    public class StringEditItem : PropertyChangedBase
    {
        private readonly string _originalValue;
        private readonly Action _changed;
        private string _value;

        public StringEditItem(string value, Action changed)
        {
            _originalValue = value;
            _value = value;
            _changed = changed;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                NotifyOfPropertyChange(() => IsDirty);
                _changed?.Invoke();
            }
        }

        public bool IsDirty => _value != _originalValue;

        public override string ToString()
        {
            return _value;
        }
    }
}
