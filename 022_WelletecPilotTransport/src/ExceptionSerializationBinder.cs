/*
 * Json.NET binder that limits which types may be named when exception data is read. A name is
 * accepted if it is on a fixed list of framework and transport types, or on a second list of
 * exception types each tied to a simple assembly name; anything else, including a null type name,
 * throws JsonSerializationException. Types on the second list are looked up on first use, loaded
 * if needed, cached by name, and accepted only if the full name matches and the type derives from
 * Exception. When writing, names carry only the simple assembly name and the full type name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Transport
{
    internal sealed class ExceptionSerializationBinder : ISerializationBinder
    {
        public static readonly ExceptionSerializationBinder Instance = new ExceptionSerializationBinder();

        private const string DATA_CLASSES = "Welletec.Pilot.DataClasses";
        private const string COMMON = "Welletec.Pilot.Common";
        private const string SERVER_API = "Welletec.Pilot.Server.Api";
        private const string SERVER_CORE = "Welletec.Pilot.Server.Core";
        private const string SERVER = "Welletec.Pilot.Server";
        private const string NPGSQL = "Npgsql";
        private const string SQLITE = "System.Data.SQLite";

        /// <summary>
        /// Keyed by full type name with ordinal comparison. Besides exception types, the list holds
        /// the runtime type of Exception.Data, Exception[] and byte[], so those members of a
        /// serialized exception can bind as well.
        /// </summary>
        private static readonly Dictionary<string, Type> KnownTypes = new Type[]
        {
            typeof(Exception),
            typeof(SystemException),
            typeof(ApplicationException),
            typeof(AggregateException),
            typeof(ArgumentException),
            typeof(ArgumentNullException),
            typeof(ArgumentOutOfRangeException),
            typeof(InvalidOperationException),
            typeof(NotSupportedException),
            typeof(NotImplementedException),
            typeof(UnauthorizedAccessException),
            typeof(TimeoutException),
            typeof(ObjectDisposedException),
            typeof(OperationCanceledException),
            typeof(System.Threading.Tasks.TaskCanceledException),
            typeof(FormatException),
            typeof(System.Collections.Generic.KeyNotFoundException),
            typeof(System.IO.IOException),
            typeof(System.IO.InvalidDataException),
            typeof(System.IO.FileNotFoundException),
            typeof(System.IO.DirectoryNotFoundException),
            typeof(TransportException),
            typeof(UnauthorizedException),
            typeof(InputLimitExceededException),
            typeof(ClosedCallbackException),
            new Exception().Data.GetType(),
            typeof(Exception[]),
            typeof(byte[])
        }.ToDictionary(t => t.FullName, StringComparer.Ordinal);

        // Pilot exception types are historically serialized with assembly name only, without
        // version/culture/public key token. Keep this explicit allow-list narrower than the
        // assemblies that contain these classes.
        private static readonly Dictionary<string, string> PilotTypes =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Welletec.Pilot.DataClasses.PilotServerException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotServerOfflineException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotServerNotFoundException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotServerAccessDeniedException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotServerRelatedChatObjectNotFoundException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotSearchQueryException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.AdminAccessDeniedException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.PilotSecurityAccessDeniedException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.InvalidCredentialsException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.AmbiguousLoginException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.AuthenticationModeForbiddenException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.ClientAddressNotAllowedException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.ServerLicenseException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.OutOfDateServerLicenseException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.OverflowCountServerLicenseException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.CheatedServerLicenseException"] = DATA_CLASSES,
                ["Welletec.Pilot.DataClasses.SignedByTestServerLicenseException"] = DATA_CLASSES,
                ["Welletec.Pilot.Common.ChangeObjectException"] = COMMON,
                ["Welletec.Pilot.Common.PilotChangeException"] = COMMON,
                ["Welletec.Pilot.Common.PilotException"] = COMMON,
                ["Welletec.Pilot.Common.ContextException"] = COMMON,
                ["Welletec.Pilot.Server.Api.VersionMatchException"] = SERVER_API,
                ["Welletec.Pilot.Server.Core.ConcurrentObjectChangeException"] = SERVER_CORE,
                ["Npgsql.NpgsqlException"] = NPGSQL,
                ["Npgsql.PostgresException"] = NPGSQL,
                ["System.Data.SQLite.SQLiteException"] = SQLITE,
                ["Welletec.Pilot.Server.FileArchiveChecker.Exceptions.FileConflictException"] = SERVER,
                ["Welletec.Pilot.Server.ExternalTasks.ExternalTaskException"] = SERVER
            };

        /// <summary>
        /// Caches lookups by type name, including failed ones stored as null, so a type that could
        /// not be found is not searched for again in this process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> ResolvedPilotTypes =
            new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>
        /// Names from both lists, fixed list first; a name on the second list is not guaranteed to
        /// resolve to a type.
        /// </summary>
        internal static IEnumerable<string> AllowedTypeNames => KnownTypes.Keys.Concat(PilotTypes.Keys);

        internal static IReadOnlyDictionary<string, string> PilotTypeAssemblies => PilotTypes;

        /// <summary>
        /// The assemblyName argument plays no part in the choice and only appears in the error
        /// message. "System.ArgumentException" with any assembly name returns
        /// typeof(ArgumentException); "Npgsql.NpgsqlException" returns a type only if an assembly
        /// named Npgsql, or this binder's own assembly, holds it.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName)
        {
            if (typeName != null)
            {
                if (KnownTypes.TryGetValue(typeName, out var known))
                    return known;

                if (PilotTypes.TryGetValue(typeName, out var pilotAssembly))
                {
                    // The cache key is the type name alone, and each name maps to one assembly in
                    // the list, so capturing pilotAssembly in the factory stays consistent.
                    var resolved = ResolvedPilotTypes.GetOrAdd(typeName, name => ResolvePilotType(name, pilotAssembly));
                    if (resolved != null)
                        return resolved;
                }
            }

            throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not allowed in exception data");
        }

        /// <summary>
        /// Accepts any type, so the allow-list applies only when reading; version, culture and key
        /// token are left out of the assembly name.
        /// </summary>
        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.GetName().Name;
            typeName = serializedType.FullName;
        }

        /// <summary>
        /// Checks assemblies already loaded in the current AppDomain by simple name before calling
        /// Assembly.Load, so a loaded assembly is not loaded again.
        /// </summary>
        private static Type ResolvePilotType(string typeName, string assemblyName)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                               .FirstOrDefault(a => a.GetName().Name == assemblyName)
                           ?? TryLoad(assemblyName);
            // Where the parts are built into one library, the type stands in the assembly that
            // holds this binder instead of the one named in the list.
            var type = assembly?.GetType(typeName, throwOnError: false)
                       ?? typeof(ExceptionSerializationBinder).Assembly.GetType(typeName, throwOnError: false);
            // Only an Exception-derived type whose full name matches exactly passes; otherwise the
            // result is null, which BindToType turns into an error.
            return type?.FullName == typeName && typeof(Exception).IsAssignableFrom(type)
                ? type
                : null;
        }

        /// <summary>
        /// Any load failure, such as a missing file or a bad name, becomes null instead of an
        /// exception.
        /// </summary>
        private static Assembly TryLoad(string assemblyName)
        {
            try
            {
                return Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
