/*
 * Settings panel shown for one measure type; it raises Changed and returns the settings for a
 * given type.
 */
using System;
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public interface IMeasureSettingsPanel
    {
        event EventHandler Changed;
        IMeasureSettings GetMeasureSettings(MeasureType measureType);
        MeasureType MeasureType { get; }
        /// <summary>
        /// measureSettings defaults to null, so Show can be called with only a measure type.
        /// </summary>
        void Show(MeasureType measureType, IMeasureSettings measureSettings = null);
        void Hide();
    }
}
