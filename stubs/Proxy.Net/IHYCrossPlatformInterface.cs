// Stand-in for Proxy.Net.CrossPlatform.IHYCrossPlatformInterface (the Proxy.Net plug-in bridge
// between a native host and .NET plug-ins, not served by any registry): the base of the interfaces
// a plug-in and its host call each other through. It declares nothing of its own.
namespace Proxy.Net.CrossPlatform
{
    public interface IHYCrossPlatformInterface
    {
    }
}
