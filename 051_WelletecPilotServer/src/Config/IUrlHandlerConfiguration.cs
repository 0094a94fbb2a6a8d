/*
 * Supplies the set of IUrlHandler instances and accepts UrlHandlerServiceParameters. Through its
 * base interfaces it also takes part in startup initialisation and disposal.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
  public interface IUrlHandlerConfiguration : IStartupInitializable, IDisposable
  {
    IEnumerable<IUrlHandler> GetUrlHandlers();

    void SetUrlHandlerParameters(UrlHandlerServiceParameters urlHandlerParameters);
  }
}
