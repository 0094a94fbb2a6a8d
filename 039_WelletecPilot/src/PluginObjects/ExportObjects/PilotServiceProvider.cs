/*
 * Exports the service provider to MEF and answers service lookups and registrations from the
 * extensions service provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IPilotServiceProvider))]
  public class PilotServiceProvider : MarshalByRefObject, IPilotServiceProvider
  {
    private readonly IPluginExtensionsServiceProvider _extensionsServiceProvider;

    public PilotServiceProvider(IPluginExtensionsServiceProvider extensionsServiceProvider)
    {
      _extensionsServiceProvider = extensionsServiceProvider;
    }

    public IEnumerable<TService> GetServices<TService>()
    {
      return _extensionsServiceProvider.GetServices<TService>();
    }

    public void Register<TService>(TService service)
    {
      // Maps Register onto the inner RegisterService method, keeping the caller's TService as the
      // type argument.
      _extensionsServiceProvider.RegisterService<TService>(service);
    }
  }
}
