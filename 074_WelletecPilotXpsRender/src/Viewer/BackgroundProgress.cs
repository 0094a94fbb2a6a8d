/*
 * View model for a cancellable background operation. Text, Value and Maximum raise change
 * notifications for binding, and CancelCommand runs the action passed at construction. The Note
 * factory builds the same shape with a close caption and IsNote set to true.
 */
using System;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class BackgroundProgress : PropertyChangedBase
    {
        private string _text;
        private int _value;
        private int _maximum;

        public BackgroundProgress(Action cancel) : this(cancel, Resources.CancelString)
        {

        }

        private BackgroundProgress(Action cancel, string cancelCaption)
        {
            CancelCommand = new DelegateCommand(cancel) { Caption = cancelCaption };
        }

        public static BackgroundProgress Note(string text, Action close)
        {
            return new BackgroundProgress(close, Resources.CloseString) {Text = text, IsNote = true};
        }

        public bool IsNote { get; private set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public int Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                NotifyOfPropertyChange(() => Maximum);
                // IsIndeterminate is derived from Maximum and has no setter, so its change must be
                // announced here.
                NotifyOfPropertyChange(() => IsIndeterminate);
            }
        }

        public bool IsIndeterminate
        {
            // True when Maximum is 0 or below, which includes the default. A new instance
            // therefore stays indeterminate until Maximum is set to a positive number.
            get { return _maximum <= 0; }
        }

        public DelegateCommand CancelCommand { get; }
    }
}
