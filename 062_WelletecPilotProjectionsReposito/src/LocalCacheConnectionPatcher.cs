/*
 * When the command line asks for the local cache, this replaces the caller's credentials, database
 * resolver and resolver factory with local-cache versions. Otherwise all three references are left
 * as they were passed in.
 */
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using System.Security;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class LocalCacheConnectionPatcher
    {
        public static void PatchIfNeeded(ref ConnectionCredentials credentials, ref IDatabaseResolver databaseResolver, ref IRemoteDatabaseIdResolverFactory resolverFactory)
        {
            if (!CommandLineArgs.UseLocalCache)
                return;

            var localCachePath = CommandLineArgs.LocalCachePath;
            // The credentials are fixed values with an empty SecureString password. The resolvers
            // below work from the cache path instead.
            credentials = ConnectionCredentials.GetConnectionCredentials("http://localcacheonly/db", "local", new SecureString());
            databaseResolver = new LocalCacheDatabaseResolver(localCachePath);
            resolverFactory = new LocalCacheRemoteDatabaseIdResolverFactory();
        }
    }
}
