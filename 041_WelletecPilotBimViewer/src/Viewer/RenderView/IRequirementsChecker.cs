/*
 * Checks a redistributable package version and returns the result as a bool.
 */
namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IRequirementsChecker
    {
        bool Check(RedistributablePackageVersion redistributableVersion);
    }
}
