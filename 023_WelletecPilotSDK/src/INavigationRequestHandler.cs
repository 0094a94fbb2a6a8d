/*
 * Receives an INavigationTarget and returns a bool.
 */
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK
{
    public interface INavigationRequestHandler
    {
        bool OnNavigationRequested(INavigationTarget navigationTarget);
    }
}
