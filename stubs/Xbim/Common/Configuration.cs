// Stand-in for Xbim.Common.Configuration and Xbim.IO.Memory (Xbim.Essentials): the toolkit's
// service set-up, which keeps the service collection it is given and builds it once.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Xbim.Common.Configuration
{
    public class XbimServices
    {
        private IServiceCollection _services = new ServiceCollection();
        private IServiceProvider _provider;

        public static XbimServices Current { get; } = new XbimServices();

        public bool IsBuilt => _provider != null;

        public IServiceProvider ServiceProvider => _provider ??= _services.BuildServiceProvider();

        public void ConfigureServices(Action<IServiceCollection> configure)
        {
            if (IsBuilt)
                throw new InvalidOperationException("The Xbim services are built already.");
            configure(_services);
        }
    }

    public class XbimServiceBuilder
    {
        internal XbimServiceBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public XbimServiceBuilder AddLoggerFactory(ILoggerFactory loggerFactory)
        {
            Services.AddSingleton(loggerFactory);
            Services.AddLogging();
            return this;
        }
    }

    public static class XbimServiceCollectionExtensions
    {
        public static IServiceCollection AddXbimToolkit(this IServiceCollection services, Action<XbimServiceBuilder> configure)
        {
            configure?.Invoke(new XbimServiceBuilder(services));
            return services;
        }
    }
}

namespace Xbim.IO.Memory
{
    using Xbim.Common.Configuration;

    /// <summary>Stand-in for the in-memory model provider registration (the stand-in's IfcStore keeps every model in memory).</summary>
    public static class MemoryModelServiceExtensions
    {
        /// <summary>
        /// Registers no service in this stub and returns the builder unchanged, whereas the
        /// toolkit's AddMemoryModel sets up the in-memory model provider.
        /// </summary>
        public static XbimServiceBuilder AddMemoryModel(this XbimServiceBuilder builder) => builder;
    }
}
namespace Xbim.Tessellator { internal static class TessellatorNamespace { } }
