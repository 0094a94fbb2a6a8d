/*
 * Reports whether a graphic layer option is one of the three FloatingUnrelatable variants:
 * current, last or all versions.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public static class GraphicLayerOptionExtensions
    {
        public static bool FloatingUnrelatable(this GraphicLayerOption option)
        {
            return option == GraphicLayerOption.FloatingUnrelatableCurrentVersion ||
                   option == GraphicLayerOption.FloatingUnrelatableLastVersion ||
                   option == GraphicLayerOption.FloatingUnrelatableAllVersions;
        }
    }
}
