/*
 * Plain width and height pair in float; the double constructor narrows each value to float and so
 * drops precision.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public struct FZSize
    {
        public float Width;
        public float Height;

        public FZSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public FZSize(double width, double height)
        {
            Width = (float)width;
            Height = (float)height;
        }
    }
}
