/*
 * A tab with a title, a version and a settable in-compare flag.
 */
namespace Welletec.Pilot.Client
{
    public interface ITab
    {
        bool IsInCompare { get; set; }
        string Title { get; }
        string Version { get; }
    }
}
