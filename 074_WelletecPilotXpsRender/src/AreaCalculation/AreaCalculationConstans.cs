/*
 * Holds shared settings for the length, area and chain measurement tools: the toolbar button ids,
 * a red base brush with hover and select variants, black and white snap marker brushes, and fill
 * opacities for the normal, hovered and selected states.
 */
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public static class AreaCalculationConstans
    {
        public const string LENGTH_CALCULATION_AUID = "lengthCalculationToolbarButton";
        public const string AREA_CALCULATION_AUID = "areaCalculationToolbarButton";
        public const string CHAIN_CALCULATION_AUID = "chainCalculationToolbarButton";

        /// <summary>
        /// Pure red (255, 0, 0); unlike the snap brushes, this brush is not frozen.
        /// </summary>
        public static readonly Brush DefaultBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));

        public static readonly Brush HoverBrush = ColorHelper.ChageBrush(DefaultBrush, -0.14f);
        public static readonly Brush SelectBrush = ColorHelper.ChageBrush(DefaultBrush, -0.2f);
        public static readonly Brush SnapGlyphBrush = CreateFrozenBrush(Colors.Black);
        public static readonly Brush SnapHaloBrush = CreateFrozenBrush(Colors.White);

        /// <summary>
        /// The fill grows stronger with interaction: 0.15 normal, 0.18 on mouse over, 0.22 when
        /// selected.
        /// </summary>
        public const double OPACITY = 0.15;
        public const double OPACITY_SELECT = 0.22;
        public const double OPACITY_MOUSE_OVER = 0.18;

        private static Brush CreateFrozenBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            // Once frozen, the brush can no longer be changed and can be shared across threads.
            brush.Freeze();
            return brush;
        }
    }
}
