/*
 * Declares a single factory method that returns an extension container.
 */
namespace Welletec.Pilot.Client.Extensions
{
    using PluginLoader.Loader;

    internal interface IExtensionContainerFactory
    {
        IExtensionContainer Create();
    }
}
