/*
 * Fluent contract for render-object display settings: each With method returns the builder so
 * calls chain, and the void Apply ends the chain.
 */
namespace Welletec.Pilot.BimUtils
{
    public interface IRenderObjectBuilder
    {
        /// <summary>
        /// Colors are passed as separate red, green, blue and alpha ints.
        /// </summary>
        IRenderObjectBuilder WithFacesColor(int r, int g, int b, int a);
        IRenderObjectBuilder WithRemoveFacesColor();
        IRenderObjectBuilder WithEdgesColor(int r, int g, int b, int a);
        IRenderObjectBuilder WithRemoveEdgesColor();

        IRenderObjectBuilder WithCheckDepth(bool iValue);

        IRenderObjectBuilder WithVisible(bool isVisible);
        IRenderObjectBuilder WithSelected(bool isSelected);
        IRenderObjectBuilder WithHovered(bool isHovered);

        IRenderObjectBuilder WithDisplayMode(DisplayMode displayMode);

        void Apply();
    }
}
