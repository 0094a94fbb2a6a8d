/*
 * When the localCache switch is present, replaces all three ref arguments so the connection goes
 * to the local cache; without the switch they stay untouched.
 */
using System.Security;
using Welletec.Pilot.Client.Data;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.Client
{
    public static class LocalCacheConnectionPatcher
    {
        public static void PatchIfNeeded(ref ConnectionCredentials credentials, ref IDatabaseResolver databaseResolver, ref IRemoteDatabaseIdResolverFactory resolverFactory)
        {
            if (!CommandLineArgs.UseLocalCache) return;
            
            // This is read first, so a missing path argument throws before any ref argument is
            // overwritten.
            var localCachePath = CommandLineArgs.LocalCachePath;
            credentials = ConnectionCredentials.GetConnectionCredentials("http://localcacheonly/db", "local", new SecureString());
            databaseResolver = new LocalCacheDatabaseResolver(localCachePath);
            resolverFactory = new LocalCacheRemoteDatabaseIdResolverFactory();

        }
    }
}
