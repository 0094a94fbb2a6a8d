/*
 * Merge options persisted through the shared settings serializer. The constructor keeps the given
 * numeration settings and then restores the stored embed flags, and Save writes them back. The
 * defaults enable graphic layers and text labels.
 */
namespace Welletec.Pilot.XpsMerger.Settings
{
    using System.Collections.Generic;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.XpsRender.Merger;

    public class MergeSettings : Welletec.Pilot.XpsRender.Merger.IMergeSettings, Welletec.Pilot.Common.ISupportSettingsSerialization
    {
        public MergeSettings(INumerationSettings numerationSettings)
        {
            this.NumerationSettings = numerationSettings;
            // Restore runs last in the constructor, after NumerationSettings is set.
            SettingsSerializer.Current.Restore(this);
        }

        [Welletec.Pilot.Common.SerializableSetting]
        public bool EmbedGraphicLayers { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public bool EmbedTextLabels { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public bool EmbedBarcodes { get; set; }

        public Welletec.Pilot.XpsRender.Merger.INumerationSettings NumerationSettings { get; }

        public string UniqueName
        {
            get => nameof(MergeSettings);
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Only two flags get defaults; EmbedBarcodes gets no entry here.
            defaultValuesByName[nameof(EmbedGraphicLayers)] = true;
            defaultValuesByName[nameof(EmbedTextLabels)] = true;
        }

        public bool Convert(ref object value, int version)
        {
            // Always returns false and leaves the value unchanged.
            return false;
        }

        public void Save()
        {
            SettingsSerializer.Current.Save(this);
        }
    }
}
