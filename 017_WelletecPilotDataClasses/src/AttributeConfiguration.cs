/*
 * Interprets one attribute's configuration string through a set of lazily evaluated views. Some
 * views read the XML root's Format, Culture, IsEditable, AllowLineBreaks and ExcludeFromSearch
 * attributes. The others are typed configurations built by other parsers: counter declarations,
 * reference book, date-time, org unit, inherited, user state, boolean, element book and auto-fill.
 * Each view is computed by its factory on first read and then cached by its Lazy<T> for the life
 * of the instance, while the static helpers parse the string again on every call. Five typed views
 * turn any parse exception into null; the others let exceptions reach the caller.
 */
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses
{
    public class AttributeConfiguration
    {
        /// <summary>
        /// Raw configuration text, never changed after construction; every factory below reads it,
        /// and it may be null, as in Empty.
        /// </summary>
        private readonly string _configuration;
        /// <summary>
        /// Each Lazy below runs its factory at most once, in the default thread-safe mode, so the
        /// first read pays the parse cost and later reads get the cached result.
        /// </summary>
        private readonly Lazy<NCounterDescriptionList> _counterDescriptions;
        private readonly Lazy<DateTimeAttributeConfiguration> _dateTimeAttributeConfiguration;
        private readonly Lazy<ReferenceBookConfiguration> _referenceBookConfiguration;
        private readonly Lazy<ElementBookConfiguration> _elementBookConfiguration;
        private readonly Lazy<string> _format;
        private readonly Lazy<UserStateConfiguration> _userStateConfiguration;
        private readonly Lazy<string> _culture;
        private readonly Lazy<bool> _isEditable;
        private readonly Lazy<bool> _allowLineBreaks;
        private readonly Lazy<bool> _excludeFromSearch;
        private readonly Lazy<OrgUnitAttributeConfiguration> _orgUnitAttributeConfiguration;
        private readonly Lazy<InheritedAttributeConfiguration> _inheritedAttributeConfiguration;
        private readonly Lazy<BooleanAttributeConfiguration> _boolAttributeConfiguration;
        private readonly Lazy<AttachmentToTaskAutoFill> _attachmentToTaskAutoFill;

        /// <summary>
        /// Shared instance over a null configuration: through the static helpers its Format and
        /// Culture come out null, IsEditable true, and AllowLineBreaks and ExcludeFromSearch false.
        /// </summary>
        public static readonly AttributeConfiguration Empty = new AttributeConfiguration(null);

        /// <summary>
        /// Only wires up factories and parses nothing, so a malformed configuration goes unnoticed
        /// until a property is read.
        /// </summary>
        public AttributeConfiguration(string configuration)
        {
            _configuration = configuration;
            _counterDescriptions = new Lazy<NCounterDescriptionList>(GetCounterDescriptions);
            _dateTimeAttributeConfiguration = new Lazy<DateTimeAttributeConfiguration>(GetDateTimeAttributeConfiguration);
            _referenceBookConfiguration = new Lazy<ReferenceBookConfiguration>(GetReferenceBookConfiguration);
            _format = new Lazy<string>(GetFormat);
            _culture = new Lazy<string>(GetCulture);
            _isEditable = new Lazy<bool>(GetIsEditable);
            _allowLineBreaks = new Lazy<bool>(GetAllowLineBreaks);
            _excludeFromSearch = new Lazy<bool>(GetExcludeFromSearch);
            _orgUnitAttributeConfiguration = new Lazy<OrgUnitAttributeConfiguration>(GetOrgUnitAttributeConfiguration);
            _elementBookConfiguration = new Lazy<ElementBookConfiguration>(GetElementBookConfiguration);
            _userStateConfiguration = new Lazy<UserStateConfiguration>(GetUserStateConfiguration);
            _inheritedAttributeConfiguration = new Lazy<InheritedAttributeConfiguration>(GetInheritedAttributeConfiguration);
            _boolAttributeConfiguration = new Lazy<BooleanAttributeConfiguration>(GetBooleanAttributeConfiguration);
            _attachmentToTaskAutoFill = new Lazy<AttachmentToTaskAutoFill>(GetAttachmentToTaskAutoFill);
        }

        public NCounterDescriptionList CounterDescriptions
        {
            get
            {
                // Lazy<T> caches an exception thrown by its factory, so every later read rethrows
                // it and lands in this catch again, returning null each time without retrying the
                // parse.
                try
                {
                    return _counterDescriptions.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public ReferenceBookConfiguration ReferenceBookConfiguration
        {
            get
            {
                try
                {
                    return _referenceBookConfiguration.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public DateTimeAttributeConfiguration DateTimeAttributeConfiguration
        {
            get
            {
                try
                {
                    return _dateTimeAttributeConfiguration.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public OrgUnitAttributeConfiguration OrgUnitAttributeConfiguration
        {
            get
            {
                try
                {
                    return _orgUnitAttributeConfiguration.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public InheritedAttributeConfiguration InheritedAttributeConfiguration
        {
            get
            {
                try
                {
                    return _inheritedAttributeConfiguration.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Unlike the five properties above, these expression-bodied ones have no try/catch, so a
        /// parse failure, such as bool.Parse meeting text other than true or false, reaches the
        /// caller on every read.
        /// </summary>
        public UserStateConfiguration UserStateConfiguration => _userStateConfiguration.Value;

        public BooleanAttributeConfiguration BooleanAttributeConfiguration => _boolAttributeConfiguration.Value;

        public AttachmentToTaskAutoFill AttachmentToTaskAutoFill => _attachmentToTaskAutoFill.Value;

        public string Format => _format.Value;

        public string Culture => _culture.Value;

        public bool IsEditable => _isEditable.Value;

        public bool AllowLineBreaks => _allowLineBreaks.Value;

        public bool ExcludeFromSearch => _excludeFromSearch.Value;

        private NCounterDescriptionList GetCounterDescriptions()
        {
            return new NCounterDescriptionList(NumeratorDeclarationListSerializer.Deserialize(_configuration));
        }

        private ReferenceBookConfiguration GetReferenceBookConfiguration()
        {
            return ReferenceBookConfiguration.Parse(_configuration);
        }

        /// <summary>
        /// Public, so callers can invoke it directly, but a direct call parses again and bypasses
        /// the value cached behind InheritedAttributeConfiguration.
        /// </summary>
        public InheritedAttributeConfiguration GetInheritedAttributeConfiguration()
        {
            return InheritedAttributeConfiguration.Deserialize(_configuration);
        }

        public BooleanAttributeConfiguration GetBooleanAttributeConfiguration()
        {
            return BooleanAttributeConfiguration.Parse(_configuration);
        }

        /// <summary>
        /// Returns whatever ElementBookAutoFill.Parse produces, and follows the same public,
        /// uncached pattern as the two methods above.
        /// </summary>
        public AttachmentToTaskAutoFill GetAttachmentToTaskAutoFill()
        {
            return ElementBookAutoFill.Parse(_configuration);
        }

        /// <summary>
        /// These instance overloads pass the stored string to the static helpers of the same name,
        /// and they are the factories behind the cached properties.
        /// </summary>
        private string GetFormat()
        {
            return GetFormat(_configuration);
        }

        private string GetCulture()
        {
            return GetCulture(_configuration);
        }

        private bool GetIsEditable()
        {
            return GetIsEditable(_configuration);
        }
        
        private bool GetAllowLineBreaks()
        {
            return GetAllowLineBreaks(_configuration);
        }

        private bool GetExcludeFromSearch()
        {
            return GetExcludeFromSearch(_configuration);
        }

        private DateTimeAttributeConfiguration GetDateTimeAttributeConfiguration()
        {
            return DateTimeAttributeConfiguration.Parse(_configuration);
        }

        private UserStateConfiguration GetUserStateConfiguration()
        {
            return UserStateConfiguration.Parse(_configuration);
        }

        private OrgUnitAttributeConfiguration GetOrgUnitAttributeConfiguration()
        {
            return OrgUnitAttributeConfiguration.Parse(_configuration);
        }
        public ElementBookConfiguration ElementBookConfiguration => _elementBookConfiguration.Value;

        private ElementBookConfiguration GetElementBookConfiguration()
        {
            return ElementBookConfiguration.Parse(_configuration);
        }
        
        /// <summary>
        /// Reads only attributes on the root element, not on descendants; for example &lt;Config
        /// Format="0.00"/&gt; yields "0.00", while absent or unparsable XML yields null.
        /// </summary>
        public static string GetFormat(string configuration)
        {
            var root = TryParseXml(configuration);
            var attr = root?.Attributes("Format").FirstOrDefault();
            return attr?.Value;
        }

        public static string GetCulture(string configuration)
        {
            var root = TryParseXml(configuration);
            var attr = root?.Attributes("Culture").FirstOrDefault();
            return attr?.Value;
        }

        /// <summary>
        /// Defaults to true when the XML is missing or unparsable or the attribute is absent;
        /// otherwise bool.Parse decides, so "false" or "False" gives false and any other text
        /// throws FormatException.
        /// </summary>
        public static bool GetIsEditable(string configuration)
        {
            var root = TryParseXml(configuration);
            if (root == null) return true;
            var attr = root.Attributes("IsEditable").FirstOrDefault();
            return attr == null || bool.Parse(attr.Value);
        }

        /// <summary>
        /// Both spellings, AllowLineBreaks and AllowLineBrakes, are read, and a true value in
        /// either is enough: AllowLineBrakes="true" with AllowLineBreaks="false" returns true.
        /// AllowLineBrakes is parsed first, so bad text there throws before the other spelling is
        /// checked.
        /// </summary>
        public static bool GetAllowLineBreaks(string configuration)
        {
            var root = TryParseXml(configuration);
            if (root == null) return false;
            var brom = root.Attributes("AllowLineBreaks").FirstOrDefault();
            var miss = root.Attributes("AllowLineBrakes").FirstOrDefault();
            if (miss != null && bool.Parse(miss.Value)) return true;
            return brom != null && bool.Parse(brom.Value);
        }

        /// <summary>
        /// Defaults to false unless the root carries ExcludeFromSearch with a value that bool.Parse
        /// reads as true.
        /// </summary>
        public static bool GetExcludeFromSearch(string configuration)
        {
            var root = TryParseXml(configuration);
            if (root == null) return false;
            var attr = root.Attributes("ExcludeFromSearch").FirstOrDefault();
            return attr != null && bool.Parse(attr.Value);
        }

        /// <summary>
        /// Common parse step for the static helpers: null or empty input and an XmlException both
        /// map to null, so callers only test for null; other exception types are not caught.
        /// </summary>
        public static XElement TryParseXml(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                    return null;
                return XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
