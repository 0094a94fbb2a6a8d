/*
 * Declares one method that receives a loading state as a boolean flag.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface ILoadingChanger
    {
        void SetLoading(bool isLoaded);
    }
}
