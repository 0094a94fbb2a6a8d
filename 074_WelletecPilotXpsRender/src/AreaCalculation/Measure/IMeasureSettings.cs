/*
 * Scale, measure and accuracy choices, each with a settable selection, an ObservableCollection of
 * options and a default getter. GetCopy returns another IMeasureSettings.
 */
using System.Collections.ObjectModel;

namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    public interface IMeasureSettings
    {
        Scale SelectedScale { get; set; }
        Measure SelectedMeasure { get; set; }
        Accuracy SelectedAccuracy { get; set; }
        ObservableCollection<Scale> ScaleList { get; }
        ObservableCollection<Measure> MeasureList { get; }
        ObservableCollection<Accuracy> AccuracyList { get; }
        Scale GetDefaultScale();
        Measure GetDefaultMeasure();
        Accuracy GetDefaultAccuracy();
        IMeasureSettings GetCopy();
    }
}
