/*
 * Implements ILoadingChanger with a SetLoading that ignores its argument and does nothing.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public class EmptyLoadingChanger : ILoadingChanger
    {
        public void SetLoading(bool isLoaded)
        { }
    }
}
