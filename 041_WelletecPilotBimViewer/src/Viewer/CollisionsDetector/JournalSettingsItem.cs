/*
 * Wraps a data object as a selectable list item for journal settings, exposing its icon, display
 * name and id. Each change of selection makes the parent re-evaluate its commands.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public class JournalSettingsItem : PropertyChangedBase, IDisposable
    {
        private IDataObject _source;
        private IJournalSettingsViewModelSource _parent;

        private bool _isSelectedVm;

        public JournalSettingsItem(IDataObject source, IJournalSettingsViewModelSource parent)
        {
            _source = source;
            _parent = parent;
        }

        public ImageSource Icon => ByteImageConverter.Convert(_source?.Type.SvgIcon);
        
        public string Name => _source?.DisplayName;

        /// <summary>
        /// Unlike Icon and Name, Id has no null guard, so it needs a source and throws once Dispose
        /// has cleared it.
        /// </summary>
        public Guid Id => _source.Id;

        public IDataObject Source => _source;

        public bool IsSelectedVM
        {
            get { return _isSelectedVm; }
            set
            {
                _isSelectedVm = value;
                // Commands are re-evaluated before the change notification, so the setter needs a
                // parent.
                _parent.InvalidateCommands();
                NotifyOfPropertyChange(nameof(IsSelectedVM));
            }
        }

        public override string ToString()
        {
            return Name;
        }


        public void Dispose()
        {
            // Clearing both references makes Name and Icon return null afterwards.
            _parent = null;
            _source = null;
        }
    }
}
