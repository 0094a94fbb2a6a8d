/*
 * Binds the merge dialog's numeration position to the merge settings it is given. Each alignment
 * property reads and writes that object's NumerationSettings directly, so a change applies at once
 * and is kept with no copy. It then raises a change notification for the binding.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    /// <summary>
    /// The merge settings dialog's model: the numeration position chosen with the radio buttons goes
    /// straight to the merge settings' numeration settings.
    /// </summary>
    public class MergeSettingsViewModel : PropertyChangedBase
    {
        private readonly IMergeSettings _mergeSettings;
        /// <summary>
        /// Stored at construction; no member of this class reads it.
        /// </summary>
        private readonly int _pagesCount;
        private List<FontFamily> _systemFonts;

        public MergeSettingsViewModel(IMergeSettings mergeSettings, int pagesCount)
        {
            _mergeSettings = mergeSettings;
            _pagesCount = pagesCount;
        }

        public HorizontalAlignment HorizontalAlignment
        {
            // The getter follows the settings object, so a change made elsewhere shows after the
            // next notification of this property.
            get { return _mergeSettings.NumerationSettings.HorizontalAlignment; }
            set
            {
                _mergeSettings.NumerationSettings.HorizontalAlignment = value;
                // Notifies after writing, so a binding that reads again sees the stored value.
                NotifyOfPropertyChange(() => HorizontalAlignment);
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _mergeSettings.NumerationSettings.VerticalAlignment; }
            set
            {
                _mergeSettings.NumerationSettings.VerticalAlignment = value;
                NotifyOfPropertyChange(() => VerticalAlignment);
            }
        }

        public void InitSystemFonts(List<FontFamily> systemFonts)
        {
            // Keeps the list it is given, replacing any earlier one.
            _systemFonts = systemFonts;
        }
    }
}
