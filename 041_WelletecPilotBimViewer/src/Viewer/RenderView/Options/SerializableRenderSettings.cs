/*
 * Groups the render options, the measurement tool settings and two point cloud palette indexes as
 * properties marked for settings serialization. The intensity palette index starts at 0 and the
 * altitude palette index at 1.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Options
{
    public class SerializableRenderSettings : ISupportSettingsSerialization
    {
        [SerializableSetting]
        public RenderOptions RenderOptions { get; set; } = new RenderOptions();

        [SerializableSetting]
        public MeasurementToolsSettings MeasurementToolsSettings { get; set; } = new MeasurementToolsSettings();

        [SerializableSetting]
        public int PointCloudIntensityPaletteIndex { get; set; }

        [SerializableSetting]
        public int PointCloudAltitudePaletteIndex { get; set; } = 1;


        /// <summary>
        /// A literal string rather than nameof, so renaming the class does not change this name.
        /// </summary>
        public string UniqueName => "SerializableRenderSettings";

        /// <summary>
        /// Records each property's current value under its nameof key, so renaming a property also
        /// renames its key. On a fresh instance the recorded values are the initial values set
        /// above.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName[nameof(RenderOptions)] = RenderOptions;
            defaultValuesByName[nameof(MeasurementToolsSettings)] = MeasurementToolsSettings;
            defaultValuesByName[nameof(PointCloudIntensityPaletteIndex)] = PointCloudIntensityPaletteIndex;
            defaultValuesByName[nameof(PointCloudAltitudePaletteIndex)] = PointCloudAltitudePaletteIndex;
        }
    }
}
