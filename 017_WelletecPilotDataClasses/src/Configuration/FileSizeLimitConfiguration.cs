using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// File limits of a type, read from direct children of the type configuration:
    /// &lt;FileSizeLimit FileExtension=".pdf" MaxSize="10485760" /&gt; caps the size in bytes,
    /// &lt;FileSizeLimit FileExtension=".exe" IsProhibited="true" /&gt; forbids the extension.
    /// FileExtension="*" applies to every extension without its own entry.
    /// </summary>
    public class FileSizeLimitConfiguration
    {
        private const string NODE_NAME = "FileSizeLimit";
        private const string ANY_EXTENSION = "*";

        private readonly Dictionary<string, Limit> _limits = new Dictionary<string, Limit>(StringComparer.OrdinalIgnoreCase);

        private FileSizeLimitConfiguration()
        {
        }

        /// <summary>
        /// True when no limit is configured, so every file is allowed.
        /// </summary>
        public bool IsEmpty => _limits.Count == 0;

        /// <summary>
        /// The extension may come with or without its dot and is matched ignoring case. A
        /// prohibited extension wins over a size limit.
        /// </summary>
        public FileAllowanceResult CheckFileAllowance(string extension, long size)
        {
            var limit = FindLimit(extension);
            if (limit == null)
                return FileAllowanceResult.Allowed;
            if (limit.IsProhibited)
                return FileAllowanceResult.FileExtensionNotAllowed;
            if (limit.MaxSize.HasValue && size > limit.MaxSize.Value)
                return FileAllowanceResult.SizeLimitExceeded;
            return FileAllowanceResult.Allowed;
        }

        public bool IsFileTypeProhibited(string extension)
        {
            return FindLimit(extension)?.IsProhibited == true;
        }

        /// <summary>
        /// Never returns null: null, empty or malformed XML gives an empty configuration. A bad
        /// entry is logged and skipped; the entries around it are still read. For a repeated
        /// extension the last entry wins.
        /// </summary>
        public static FileSizeLimitConfiguration Parse(string configuration, ILog logger)
        {
            var config = new FileSizeLimitConfiguration();
            if (string.IsNullOrEmpty(configuration))
                return config;

            XElement root;
            try
            {
                root = XElement.Parse(configuration);
            }
            catch
            {
                return config;
            }

            var elements = root.Elements().Where(e => e.Name.LocalName.Equals(NODE_NAME, StringComparison.InvariantCultureIgnoreCase));
            foreach (var element in elements)
            {
                try
                {
                    var extension = NormalizeExtension(element.GetAttributeIgnoreCase("FileExtension")?.Value);
                    if (string.IsNullOrEmpty(extension))
                        continue;

                    var maxSizeAttribute = element.GetAttributeIgnoreCase("MaxSize");
                    var prohibitedAttribute = element.GetAttributeIgnoreCase("IsProhibited");
                    var limit = new Limit
                    {
                        MaxSize = maxSizeAttribute == null ? null : long.Parse(maxSizeAttribute.Value, CultureInfo.InvariantCulture),
                        IsProhibited = prohibitedAttribute != null && bool.Parse(prohibitedAttribute.Value)
                    };
                    if (limit.MaxSize == null && !limit.IsProhibited)
                        continue;

                    config._limits[extension] = limit;
                }
                catch (Exception ex)
                {
                    logger?.Error($"Failed to parse {nameof(FileSizeLimitConfiguration)} {element}", ex);
                }
            }

            return config;
        }

        private Limit FindLimit(string extension)
        {
            var key = NormalizeExtension(extension) ?? string.Empty;
            if (_limits.TryGetValue(key, out var limit))
                return limit;
            return _limits.TryGetValue(ANY_EXTENSION, out var anyLimit) ? anyLimit : null;
        }

        /// <summary>
        /// ".PDF", "pdf" and " .pdf " all give ".pdf"; "*" stays as it is.
        /// </summary>
        private static string NormalizeExtension(string extension)
        {
            var value = extension?.Trim();
            if (string.IsNullOrEmpty(value) || value == ANY_EXTENSION)
                return value;
            return (value.StartsWith(".") ? value : "." + value).ToLowerInvariant();
        }

        private sealed class Limit
        {
            public long? MaxSize { get; set; }

            public bool IsProhibited { get; set; }
        }
    }
}
