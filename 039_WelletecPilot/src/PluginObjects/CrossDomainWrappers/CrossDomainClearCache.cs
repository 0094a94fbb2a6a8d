/*
 * Forwards a cache-clearing implementation across application domains. Any failure from Title,
 * GetInfo, ExecuteClearCache or StopClearCache is rethrown as a PluginException carrying the
 * plugin name and the original exception. Event subscriptions go straight to the wrapped object.
 */
using System;
using Welletec.Pilot.SDK.ClearCache;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainClearCache : MarshalByRefObject, IClearCache, IDisposable
  {
    private IClearCache _clearCache;
    private readonly string _extensionName;

    public string Title
    {
      get
      {
        try
        {
          return _clearCache.Title;
        }
        catch (Exception ex)
        {
          throw new PluginException(_extensionName, ex);
        }
      }
    }

    public CrossDomainClearCache(IClearCache clearCache)
    {
      _clearCache = clearCache;
      // Read once from the domain where the wrapper is constructed, so every later error is tagged
      // with that plugin name.
      _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
    }

    event EventHandler<ClearCacheProgressChangedEventArgs> IClearCache.ClearCacheProgressChanged
    {
      add { _clearCache.ClearCacheProgressChanged += value; }
      remove { _clearCache.ClearCacheProgressChanged -= value; }
    }

    public void GetInfo(ClearCacheInfo clearCacheInfo)
    {
      try
      {
        _clearCache.GetInfo(clearCacheInfo);
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    public void ExecuteClearCache()
    {
      try
      {
        _clearCache.ExecuteClearCache();
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    public void StopClearCache()
    {
      try
      {
        _clearCache.StopClearCache();
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    public void Dispose()
    {
      // After this, each wrapped call hits a null reference inside its try block and so surfaces
      // as a PluginException.
      _clearCache = null;
    }
  }
}
