/*
 * Page numbering options persisted through the shared settings serializer: position offsets, start
 * number, font and size, alignment, and pages to skip. The constructor restores stored values and
 * Save writes them back. FillDefaultValues supplies the defaults: numbers start at 1 in size 20 at
 * bottom centre, with no ignored pages.
 */
namespace Welletec.Pilot.XpsMerger.Settings
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.XpsRender.Merger;

    public class NumerationSettings : INumerationSettings, Welletec.Pilot.Common.ISupportSettingsSerialization
    {
        [Welletec.Pilot.Common.SerializableSetting]
        public int OffsetX { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public int OffsetY { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public int StartIndex { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public int FontSize { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public string Font { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public VerticalAlignment VerticalAlignment { get; set; }

        [Welletec.Pilot.Common.SerializableSetting]
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Kept as raw text; nothing in this class parses it.
        /// </summary>
        [Welletec.Pilot.Common.SerializableSetting]
        public string IgnoredPages { get; set; }

        public NumerationSettings()
        {
            SettingsSerializer.Current.Restore(this);
        }

        public void Save()
        {
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName
        {
            get => nameof(NumerationSettings);
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName[nameof(OffsetX)] = 0;
            defaultValuesByName[nameof(OffsetY)] = 0;
            defaultValuesByName[nameof(StartIndex)] = 1;
            defaultValuesByName[nameof(FontSize)] = 20;
            // The font default is added only when a matching family is found; otherwise Font gets
            // no default entry.
            var fontFamily = GetDefaultFontFamily();
            if (fontFamily != null)
            {
                defaultValuesByName[nameof(Font)] = fontFamily.ToString();
            }
            defaultValuesByName[nameof(VerticalAlignment)] = VerticalAlignment.Bottom;
            defaultValuesByName[nameof(HorizontalAlignment)] = HorizontalAlignment.Center;
            defaultValuesByName[nameof(IgnoredPages)] = string.Empty;
        }

        public bool Convert(ref object value, int version)
        {
            // Always returns false and leaves the value unchanged.
            return false;
        }

        private FontFamily GetDefaultFontFamily()
        {
            try
            {
                // Picks the WPF system font family whose Source equals the name of the Windows
                // Forms default font family. No match gives null, and any exception is swallowed
                // and also gives null.
                return Fonts.SystemFontFamilies.FirstOrDefault(f => f.Source.Equals(System.Drawing.SystemFonts.DefaultFont.FontFamily.Name));
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
