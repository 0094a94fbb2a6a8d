/*
 * Holds serializable markup palette settings: three colours, a text decoration kind and a stroke
 * thickness whose setter clamps it to the range 1 to 10.
 */
using System;

namespace Welletec.Pilot.Common.SettingsSerialization.Serializable
{
    [Serializable]
    public class MarkupPaletteS
    {
        private int _strokeThickness = 1;

        public ColorS BorderColor { get; set; }

        public ColorS FillColor { get; set; }

        public ColorS StrokeColor { get; set; }

        public int TextDecorationKind { get; set; }

        public int StrokeThickness
        {
            get => _strokeThickness;
            set
            {
                // Values out of range are clamped rather than rejected, so 0 becomes 1 and 15
                // becomes 10.
                if (value < 1)
                    value = 1;

                if (value > 10)
                    value = 10;

                _strokeThickness = value;
            }
        }
    }
}
