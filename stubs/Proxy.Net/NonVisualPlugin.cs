// Stand-in for Proxy.Net.NonVisualPlugin (the Proxy.Net plug-in bridge's base class of a plug-in
// without a window of its own, not served by any registry). The plug-ins that derive from it hide
// its members with their own, so it declares none.
namespace Proxy.Net
{
    public class NonVisualPlugin
    {
    }
}
