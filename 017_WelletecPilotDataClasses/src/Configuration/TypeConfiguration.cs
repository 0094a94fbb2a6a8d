/*
 * Wraps the raw XML configuration of a type and exposes each setting as a property that is parsed
 * only when first read. Each setting has its own Lazy field whose factory hands the same stored
 * string to one parser. Reading one setting therefore never parses the others, and each result is
 * computed once per instance. Versions limits, remarks and calendars catch parser errors in the
 * getter and return an empty sequence or null; the remaining properties let exceptions through.
 * GetBool and GetStringCollection are public helpers that read a single root attribute by its
 * exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace Welletec.Pilot.DataClasses.Configuration
{
    public class TypeConfiguration
    {
        /// <summary>
        /// One logger per class is handed to every sub-parser, so their errors are logged under
        /// this type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TypeConfiguration));
        private readonly string _configuration;
        private readonly Lazy<IEnumerable<VersionsLimitTypeConfiguration>> _versionsLimitTypeConfigurations;
        private readonly Lazy<RemarksConfiguration> _remarksConfigurations;
        private readonly Lazy<CalendarConfiguration> _calendarConfiguration;
        private readonly Lazy<FileSizeLimitConfiguration> _fileSizeLimitConfiguration;
        private readonly Lazy<IReadOnlyCollection<string>> _excludeFromSearch;
        private readonly Lazy<IReadOnlyCollection<string>> _attachmentsEditableBy;
        private readonly Lazy<bool> _preferRelativeDeadline;

        /// <summary>
        /// Only stores the string and wires up the factories; nothing is parsed here, so
        /// construction succeeds even for malformed XML.
        /// </summary>
        public TypeConfiguration(string configuration)
        {
            _configuration = configuration;
            _versionsLimitTypeConfigurations =
                new Lazy<IEnumerable<VersionsLimitTypeConfiguration>>(GetVersionsLimitTypeConfigurations);
            _remarksConfigurations = new Lazy<RemarksConfiguration>(GetRemarkConfigurations);
            _calendarConfiguration = new Lazy<CalendarConfiguration>(GetCalendarConfigurations);
            _fileSizeLimitConfiguration = new Lazy<FileSizeLimitConfiguration>(GetFileSizeLimitConfiguration);
            _excludeFromSearch = new Lazy<IReadOnlyCollection<string>>(GetExcludeFromSearch);
            _attachmentsEditableBy = new Lazy<IReadOnlyCollection<string>>(GetAttachmentsEditableBy);
            _preferRelativeDeadline = new Lazy<bool>(GetPreferRelativeDeadline);
        }
        /// <summary>
        /// Типы, которые надо исключить из поиска
        /// </summary>
        public IReadOnlyCollection<string> ExcludeFromSearch => _excludeFromSearch.Value;

        /// <summary>
        /// Типы, которым разрешено редактирование вложений
        /// </summary>
        public IReadOnlyCollection<string> AttachmentsEditableBy => _attachmentsEditableBy.Value;

        /// <summary>
        /// Предпочитать относительный срок исполнения
        /// </summary>
        public bool PreferRelativeDeadline => _preferRelativeDeadline.Value;

        public IEnumerable<VersionsLimitTypeConfiguration> VersionsLimitTypeConfigurations
        {
            get
            {
                try
                {
                    // A Lazy built with only a factory caches an exception thrown by that factory,
                    // so after one failure every read rethrows and lands here, returning an empty
                    // sequence each time.
                    return _versionsLimitTypeConfigurations.Value;
                }
                catch (Exception)
                {
                    return Enumerable.Empty<VersionsLimitTypeConfiguration>();
                }
            }
        }

        /// <summary>
        /// Конфигурация разметки
        /// </summary>
        public RemarksConfiguration RemarkConfigurations
        {
            get
            {
                try
                {
                    return _remarksConfigurations.Value;
                }
                catch (Exception)
                {
                    // Null stands both for a failed parse and for RemarksConfiguration.Parse
                    // returning null on empty or malformed XML.
                    return null;
                }
            }
        }

        /// <summary>
        /// Конфигурация календарей
        /// </summary>
        public CalendarConfiguration CalendarConfiguration
        {
            get
            {
                try
                {
                    return _calendarConfiguration.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Конфигурация лимита файла
        /// </summary>
        public FileSizeLimitConfiguration FileSizeLimitConfiguration => _fileSizeLimitConfiguration.Value;

        private IEnumerable<VersionsLimitTypeConfiguration> GetVersionsLimitTypeConfigurations()
        {
            return VersionsLimitTypeConfiguration.Parse(_configuration, Logger);
        }

        private RemarksConfiguration GetRemarkConfigurations()
        {
            return RemarksConfiguration.Parse(_configuration, Logger);
        }

        private CalendarConfiguration GetCalendarConfigurations()
        {
            return CalendarConfiguration.Parse(_configuration, Logger);
        }

        private FileSizeLimitConfiguration GetFileSizeLimitConfiguration()
        {
            return FileSizeLimitConfiguration.Parse(_configuration, Logger);
        }

        private IReadOnlyCollection<string> GetExcludeFromSearch()
        {
            // nameof keeps the XML attribute name equal to the property name, so renaming the
            // property also changes which attribute is read from the configuration.
            return GetStringCollection(_configuration, nameof(ExcludeFromSearch));
        }

        private IReadOnlyCollection<string> GetAttachmentsEditableBy()
        {
            return GetStringCollection(_configuration, nameof(AttachmentsEditableBy));
        }
        
        private bool GetPreferRelativeDeadline()
        {
            return GetBool(_configuration, nameof(PreferRelativeDeadline));
        }

        /// <summary>
        /// Returns true only when the attribute exists and its trimmed value parses as true: " true
        /// " gives true, while "yes", "1" or a missing attribute give false. The name is matched
        /// exactly, with case, unlike GetAttributeIgnoreCase.
        /// </summary>
        public static bool GetBool(string configuration, string propertyName)
        {
            var elem = AttributeConfiguration.TryParseXml(configuration);
            var attr = elem?.Attributes(propertyName).FirstOrDefault();
            var result = attr != null && bool.TryParse(attr.Value.Trim(), out var parsedResult)
                   && parsedResult;
            return result;
        }

        /// <summary>
        /// Splits on commas, drops empty pieces and trims the rest: "A, B,,C" gives ["A", "B",
        /// "C"]. A piece made only of spaces survives the split and becomes an empty string after
        /// trimming. A null element, a missing attribute or an empty value all give an empty array.
        /// </summary>
        public static IReadOnlyCollection<string> GetStringCollection(string configuration, string propertyName)
        {
            var elem = AttributeConfiguration.TryParseXml(configuration);
            if (elem is null)
                return Array.Empty<string>();
            var attr = elem.Attributes(propertyName).FirstOrDefault();
            return attr is null || string.IsNullOrEmpty(attr.Value)
                   ? Array.Empty<string>()
                   : attr.Value
                       .Split(new []{ "," }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(x => x.Trim())
                       .ToArray();
        }
    }
}
