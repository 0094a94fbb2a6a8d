/*
 * Holds the editable micromark settings behind the settings dialog. The constructor creates the
 * commands and the list of offered font sizes, then loads the saved settings from the store into
 * the bound properties. Property setters raise change notifications for the view, the position
 * command updates the alignment, and the OK command writes all four values back to the store as a
 * new MicromarkSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    internal class MicromarksSettingsViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IMicromarksSettingsStore _settingsStore;
        private readonly DelegateCommand<MicromarkAlignment?> _positionCommand;
        private readonly DelegateCommand _okCommand;
        private readonly List<int> _fontSizes;
        private int _horizontalOffset;
        private int _verticalOffset;
        private int _fontSize;
        private MicromarkAlignment _alignment;

        public MicromarksSettingsViewModel(IMicromarksSettingsStore settingsStore)
        {
            _settingsStore = settingsStore;

            _positionCommand = new DelegateCommand<MicromarkAlignment?>(SetMicromarkAligment);
            _okCommand = new DelegateCommand(OnOk);

            // Must be filled before Initialize runs, because a stored font size of 0 falls back to
            // the first entry of this list.
            _fontSizes = new List<int> {8, 9, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72};

            Initialize();
        }

        public System.Windows.Input.ICommand PositionCommand { get { return _positionCommand; } }

        public System.Windows.Input.ICommand OkCommand { get { return _okCommand; } }

        public string Title { get { return Properties.Resources.MicromarksSettingsCommandCaption; } }

        public int HorizontalOffset
        {
            get { return _horizontalOffset; }
            set
            {
                _horizontalOffset = value;
                NotifyOfPropertyChange("HorizontalOffset");
            }
        }

        public int VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                _verticalOffset = value;
                NotifyOfPropertyChange("VerticalOffset");
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                NotifyOfPropertyChange("FontSize");
            }
        }

        public MicromarkAlignment Alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                NotifyOfPropertyChange("Alignment");
            }
        }

        public IList<int> FontSizes { get { return _fontSizes; } }

        private void OnOk()
        {
            // Builds a fresh settings object from the current values and hands it to the store in
            // a single Save call.
            var settings = new MicromarkSettings
                {
                    Alignment = _alignment,
                    FontSize = FontSize,
                    HorizontalOffset = HorizontalOffset,
                    VerticalOffset = VerticalOffset
                };
            _settingsStore.Save(settings);
        }
        /// <summary>
        /// A null argument, such as a command parameter that is not set, leaves the alignment
        /// unchanged.
        /// </summary>
        private void SetMicromarkAligment(MicromarkAlignment? alignment)
        {
            if (alignment != null)
            {
                _alignment = (MicromarkAlignment)alignment;
            }
        }

        private void Initialize()
        {
            var settings = _settingsStore.Load();
            Alignment = settings.Alignment;
            HorizontalOffset = settings.HorizontalOffset;
            VerticalOffset = settings.VerticalOffset;
            FontSize = settings.FontSize;
            // Example: settings loaded with FontSize 0 end with FontSize 8, the first offered
            // size; any other stored value is kept even if it is not in FontSizes.
            if (FontSize == 0)
            {
                FontSize = _fontSizes.First();
            }
        }
    }
}
