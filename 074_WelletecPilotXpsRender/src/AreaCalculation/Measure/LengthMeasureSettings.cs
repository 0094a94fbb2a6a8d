/*
 * Holds one length-measurement choice of scale, unit and decimal accuracy, taken from the shared
 * static lists in Measures. The constructor binds those lists first and then picks defaults.
 * GetCopy builds a new instance and overwrites its defaults with the current selections.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    public class LengthMeasureSettings : IMeasureSettings
    {
        public LengthMeasureSettings()
        {
            ScaleList = Measures.LengthScaleList;
            MeasureList = Measures.LengthMeasureList;
            AccuracyList = Measures.AccuracyList;

            // Defaults must come after the lists are assigned, because each lookup searches its
            // list. First throws if nothing matches, so renaming the "1:1", millimetre or "0"
            // entries in Measures breaks construction.
            SelectedScale = GetDefaultScale();
            SelectedMeasure = GetDefaultMeasure();
            SelectedAccuracy = GetDefaultAccuracy();
        }

        #region Default settings

        public Scale GetDefaultScale()
        {
            return ScaleList.First(p => p.Name.Equals("1:1"));
        }

        public Measure GetDefaultMeasure()
        {
            return MeasureList.First(p => p.Name.Equals(Resources.Millimeter));
        }

        public Accuracy GetDefaultAccuracy()
        {
            return AccuracyList.First(p => p.Name.Equals("0"));
        }

        /// <summary>
        /// Return copy of actual settings.
        /// </summary>
        public IMeasureSettings GetCopy()
        {
            // The initializer runs after the constructor, so the defaults are set and then
            // replaced. Both instances share the same static lists and the same selected objects,
            // which are not cloned.
            return new LengthMeasureSettings
            {
                SelectedScale = SelectedScale,
                SelectedMeasure = SelectedMeasure,
                SelectedAccuracy = SelectedAccuracy
            };
        }
        #endregion

        #region Selected values
        public Scale SelectedScale { get; set; }
        public Measure SelectedMeasure { get; set; }
        public Accuracy SelectedAccuracy { get; set; }

        #endregion

        #region Selection Lists
        public ObservableCollection<Scale> ScaleList { get; }
        public ObservableCollection<Measure> MeasureList { get; }
        public ObservableCollection<Accuracy> AccuracyList { get; }
        #endregion
    }
}
