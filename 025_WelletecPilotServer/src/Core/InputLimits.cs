using System;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Configurable ceilings for client-controlled input. The common frame limit is the outer boundary;
    /// the per-area limits split that budget into semantic limits so a huge field cannot consume the whole request.
    /// Values are byte counts unless otherwise stated.
    /// </summary>
    [Serializable]
    public sealed class InputLimitsParameters
    {
        /// <summary>Maximum encoded request/response frame, in bytes; raising it raises risk and memory pressure.</summary>
        public int MaxRequestBytes { get; set; } = 128 * 1024 * 1024;

        /// <summary>Maximum protobuf body carried in an RpcParameters item; must not exceed MaxRequestBytes.</summary>
        public int MaxRpcParameterBytes { get; set; } = 8 * 1024 * 1024;
        /// <summary>Maximum RPC header, in bytes; must not exceed MaxRequestBytes.</summary>
        public int MaxRpcHeaderBytes { get; set; } = 4 * 1024;
        /// <summary>Maximum RPC depth; must not exceed 64.</summary>
        public int MaxRpcDepth { get; set; } = 64;
        /// <summary>Maximum RPC method URL length, in bytes.</summary>
        public int MaxRpcUrlLength { get; set; } = 16 * 1024;
        /// <summary>Maximum number of RPC parameters.</summary>
        public int MaxRpcParameterCount { get; set; } = 64;
        /// <summary>Maximum number of bytes in one RPC method or parameter name.</summary>
        public int MaxRpcNameLength { get; set; } = 256;
        /// <summary>Maximum command-center method or event name, in bytes.</summary>
        public int MaxCommandNameLength { get; set; } = 256;
        /// <summary>Maximum login length, in bytes.</summary>
        public int MaxLoginLength { get; set; } = 256;
        /// <summary>Maximum password length, in bytes.</summary>
        public int MaxPasswordLength { get; set; } = 16 * 1024;
        /// <summary>Maximum authentication token length, in bytes.</summary>
        public int MaxTokenLength { get; set; } = 128 * 1024;
        /// <summary>Maximum redirect URL length, in bytes.</summary>
        public int MaxRedirectUrlLength { get; set; } = 4 * 1024;
        /// <summary>Maximum database name length, in bytes.</summary>
        public int MaxDatabaseNameLength { get; set; } = 512;
        /// <summary>Maximum public message text length, in bytes; raising allows longer broadcasts.</summary>
        public int MaxTextLength { get; set; } = 64 * 1024;
        /// <summary>Maximum user/display name length, in bytes.</summary>
        public int MaxNameLength { get; set; } = 512;
        /// <summary>Maximum contact/email length, in bytes.</summary>
        public int MaxContactLength { get; set; } = 256;
        /// <summary>Maximum comment length, in bytes.</summary>
        public int MaxCommentLength { get; set; } = 16 * 1024;
        /// <summary>Maximum file archive settings length, in bytes.</summary>
        public int MaxSettingsLength { get; set; } = 1024 * 1024;
        /// <summary>Maximum server configuration length, in bytes.</summary>
        public int MaxConfigurationLength { get; set; } = 4 * 1024 * 1024;
        /// <summary>Maximum administrator message text length, in characters.</summary>
        public int MaxMessageTextLength { get; set; } = 10000;
        /// <summary>Maximum byte size of one binary; must not exceed MaxBatchBytes.</summary>
        public int MaxBinaryBytes { get; set; } = 4 * 1024 * 1024;
        /// <summary>Maximum encoded proto object body in an update; must not exceed MaxBatchBytes.</summary>
        public int MaxObjectBytes { get; set; } = 8 * 1024 * 1024;
        /// <summary>Maximum encoded update body; must cover MaxObjectBytes and MaxBinaryBytes.</summary>
        public int MaxBatchBytes { get; set; } = 32 * 1024 * 1024;
        /// <summary>Maximum collection size in a change, parameter, identity, or container field; raising amplifies allocation.</summary>
        public int MaxCollectionCount { get; set; } = 100000;
        /// <summary>Maximum object and file changes in one update; raising increases worst-case work.</summary>
        public int MaxChangeCount { get; set; } = 10000;
        /// <summary>Maximum graph nesting for generic request objects; raising increases depth-check work.</summary>
        public int MaxGraphDepth { get; set; } = 64;
        /// <summary>Maximum node count while checking a generic request object.</summary>
        public int MaxGraphNodeCount { get; set; } = 2000000;

        /// <summary>
        /// Journal limits are checked against each other in Validate; raising one field length can
        /// require raising MaxJournalEventBytes.
        /// </summary>
        public int MaxJournalAddressLength { get; set; } = 128;
        public int MaxJournalTitleLength { get; set; } = 512;
        public int MaxJournalErrorLength { get; set; } = 2048;
        public int MaxJournalPluginLength { get; set; } = 4096;
        public int MaxJournalPluginResultCount { get; set; } = 256;
        public int MaxJournalDetailTextLength { get; set; } = 2048;
        public int MaxJournalDetailItemCount { get; set; } = 128;
        public int MaxJournalDetailDepth { get; set; } = 8;
        public int MaxJournalDetailBudgetBytes { get; set; } = 32 * 1024;
        public int MaxJournalAdditionalBytes { get; set; } = 32 * 1024;
        public int MaxJournalEventBytes { get; set; } = 64 * 1024;

        /// <summary>
        /// A shallow copy is enough because every property is a value type.
        /// </summary>
        public InputLimitsParameters Copy() => (InputLimitsParameters)MemberwiseClone();

        public void Validate()
        {
            // Reflection covers every int property, including ones added later, so each new limit
            // must also default to at least 1.
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(int)))
            {
                if ((int)property.GetValue(this) < 1)
                    throw new InvalidOperationException($"InputLimits.{property.Name} must be greater than zero.");
            }

            if (MaxRpcHeaderBytes > MaxRequestBytes)
                throw new InvalidOperationException("InputLimits.MaxRpcHeaderBytes must not exceed MaxRequestBytes.");
            if (MaxRpcParameterBytes > MaxRequestBytes)
                throw new InvalidOperationException("InputLimits.MaxRpcParameterBytes must not exceed MaxRequestBytes.");
            // Depths are capped at a fixed 64 no matter what MaxRequestBytes allows.
            if (MaxRpcDepth > 64 || MaxGraphDepth > 64 || MaxJournalDetailDepth > 64)
                throw new InvalidOperationException($"Configured input depth must not exceed {64}.");
            if (MaxObjectBytes > MaxBatchBytes || MaxBinaryBytes > MaxBatchBytes)
                throw new InvalidOperationException("InputLimits.MaxBatchBytes must cover object and binary limits.");
            if (MaxJournalAdditionalBytes > MaxJournalEventBytes)
                throw new InvalidOperationException("InputLimits.MaxJournalAdditionalBytes must not exceed MaxJournalEventBytes.");
            if (MaxJournalAdditionalBytes < 1024 || MaxJournalDetailBudgetBytes > MaxJournalAdditionalBytes)
                throw new InvalidOperationException("InputLimits journal detail budget must fit MaxJournalAdditionalBytes (minimum 1024).");
            if (MaxJournalDetailTextLength < "[journal details omitted: input limit or invalid data]".Length
                || MaxJournalDetailBudgetBytes < 256)
                throw new InvalidOperationException("InputLimits journal detail limits are too small for a compatible omission marker.");

            const int nonTextualJournalJson = 256;
            // Each text field is counted three times, presumably allowing for escaping growth in
            // JSON. With the defaults: 256 + 32768 + 3 × (128 + 512 + 2048 + 4096) = 53376, which
            // fits within 65536.
            var minimumMaximumEvent = (long)nonTextualJournalJson + MaxJournalAdditionalBytes
                + 3L * (MaxJournalAddressLength + MaxJournalTitleLength
                    + MaxJournalErrorLength + MaxJournalPluginLength);
            if (minimumMaximumEvent > MaxJournalEventBytes)
            {
                throw new InvalidOperationException(
                    "InputLimits.MaxJournalEventBytes is too small for configured journal fields.");
            }
            // Strictly greater than the marker plus one character; with the marker's length of 54,
            // the smallest accepted value is 56.
            if (MaxJournalErrorLength <= "[journal details omitted: input limit or invalid data]".Length + 1)
                throw new InvalidOperationException("InputLimits.MaxJournalErrorLength is too small for the omission marker.");
            if (MaxJournalPluginLength <= " [truncated]".Length)
                throw new InvalidOperationException($"InputLimits.MaxJournalPluginLength must be greater than {" [truncated]".Length}.");
        }
    }

    /// <summary>Validated run-time source of the input limits.</summary>
    public static class ServerInputLimits
    {
        /// <summary>
        /// Defaults are validated at type initialization, so an inconsistent change to the defaults
        /// surfaces as a TypeInitializationException on first use.
        /// </summary>
        private static InputLimitsParameters _current = CreateDefault();

        /// <summary>
        /// Current limits.
        /// </summary>
        public static InputLimitsParameters Current => Volatile.Read(ref _current);

        /// <summary>
        /// Replaces the current limits with a validated copy of the given value; invalid values throw
        /// and leave the current limits unchanged.
        /// </summary>
        public static void Apply(InputLimitsParameters value)
        {
            // Null means compiled defaults. The copy keeps later changes to the caller's object
            // from bypassing validation.
            var copy = (value ?? new InputLimitsParameters()).Copy();
            copy.Validate();
            // Readers see either the old or the new object in full, never a partly updated one.
            Interlocked.Exchange(ref _current, copy);
        }

        /// <summary>Restores the compiled defaults.</summary>
        public static void Reset() => Apply(new InputLimitsParameters());
        private static InputLimitsParameters CreateDefault()
        {
            var value = new InputLimitsParameters();
            value.Validate();
            return value;
        }
    }

    /// <summary>
    /// Records only the first unknown element whose parent object is InputLimitsParameters; unknown
    /// elements elsewhere in the configuration are still ignored.
    /// </summary>
    internal sealed class UnknownInputLimit
    {
        private string _name;

        public static UnknownInputLimit Watch(XmlSerializer serializer)
        {
            var watcher = new UnknownInputLimit();
            serializer.UnknownElement += (sender, e) =>
            {
                if (watcher._name == null && e.ObjectBeingDeserialized is InputLimitsParameters)
                    watcher._name = e.Element.Name;
            };
            return watcher;
        }

        public void ThrowIfFound()
        {
            if (_name != null)
                throw new InvalidOperationException($"Unknown InputLimits element '{_name}'. Remove it or correct the name; see docs/security/configurable-input-limits.md for the current names.");
        }
    }
}
