/*
 * An empty internal class with only a parameterless constructor and no state.
 */
namespace Welletec.Pilot.Client.Xps.Barcode
{
    internal class BarcodeLabelModifierBackend
    {
        public BarcodeLabelModifierBackend()
        {
        }
    }
}
