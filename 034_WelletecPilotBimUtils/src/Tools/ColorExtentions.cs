namespace Welletec.Pilot.BimUtils.Tools
{
    public static class ColorExtentions
    {
        /// <summary>
        /// A colour packed as the meshes' colours are (MeshProperties.MeshColor, ModelMesh.Color):
        /// R in the high byte, then G, B, and A in the low byte.
        /// </summary>
        public static uint SerializeColor(byte a, byte r, byte g, byte b)
        {
            return (uint)r << 24 | (uint)g << 16 | (uint)b << 8 | a;
        }
    }
}
