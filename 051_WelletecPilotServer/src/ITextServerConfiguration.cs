/*
 * Declares one read-write string Url property for implementers.
 */
namespace Welletec.Pilot.Server
{
    public interface ITextServerConfiguration
    {
        string Url
        {
            get;
            set;
        }
    }
}
