/*
 * Forwards every attribute-format parsing and formatting call unchanged to an inner
 * IAttributeFormatParser. TypeResolver builds it with that inner parser taken from
 * IExportsContainer, and its [Export] lets plugin imports of IAttributeFormatParser receive this
 * wrapper, which as a MarshalByRefObject is reached by reference from another AppDomain.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Security.Permissions;
    using SDK;

    [Export(typeof(IAttributeFormatParser))]
    public class AttributeFormatParser : MarshalByRefObject, IAttributeFormatParser, IDisposable
    {
        private readonly IAttributeFormatParser _attributeFormatParser;
        
        /// <summary>
        /// Rejects null at construction, so every forwarding member can use the field without a
        /// check.
        /// </summary>
        public AttributeFormatParser(IAttributeFormatParser attributeFormatParser)
        {
            if (attributeFormatParser == null)
            {
                throw new ArgumentNullException(nameof(attributeFormatParser));
            }

            _attributeFormatParser = attributeFormatParser;
        }
        
        /// <summary>
        /// The out value and the return flag come straight from the inner parser; this wrapper adds
        /// no default when parsing fails.
        /// </summary>
        public bool TryParseNumeratorDeclaration(string declaration, out IEnumerable<INumeratorInfo> numeratorInfo)
        {
            return _attributeFormatParser.TryParseNumeratorDeclaration(declaration, out numeratorInfo);
        }
        
        public bool TryParseReferenceBookConfiguration(string configuration,
            out IReferenceBookConfiguration referenceBookConfiguration)
        {
            return _attributeFormatParser.TryParseReferenceBookConfiguration(configuration, out referenceBookConfiguration);
        }

        public bool TryParseElementBookConfiguration(string configuration, out IElementBookConfiguration elementBookConfiguration)
        {
            return _attributeFormatParser.TryParseElementBookConfiguration(configuration, out elementBookConfiguration);
        }

        public bool TryParseUserStateConfiguration(string configuration, out IUserStateConfiguration userStateConfiguration)
        {
            return _attributeFormatParser.TryParseUserStateConfiguration(configuration, out userStateConfiguration);
        }
        
        /// <summary>
        /// Like the members around it, returns exactly what the inner parser returns, null
        /// included.
        /// </summary>
        public string PreviewNumeratorFormat(string configuration, Dictionary<string, string> values)
        {
            return _attributeFormatParser.PreviewNumeratorFormat(configuration, values);
        }

        /// <summary>
        /// typeId is handed on as given; no range check happens here.
        /// </summary>
        public string FillNumeratorFormatKeywords(string selectedNumeratorAttrValue, Dictionary<string, object> values, int typeId)
        {
            return _attributeFormatParser.FillNumeratorFormatKeywords(selectedNumeratorAttrValue, values, typeId);
        }

        public string AttributesFormat(string format, Dictionary<string, object> attributes)
        {
            return _attributeFormatParser.AttributesFormat(format, attributes);
        }
        
        public string GetAttributeFormat(string configuration)
        {
            return _attributeFormatParser.GetAttributeFormat(configuration);
        }

        public string GetAttributeFormatCulture(string configuration)
        {
            return _attributeFormatParser.GetAttributeFormatCulture(configuration);
        }

        /// <summary>
        /// Read from the inner parser on each access, not cached.
        /// </summary>
        public string DeferredNumeratorAttributeValuePrefix =>
            _attributeFormatParser.DeferredNumeratorAttributeValuePrefix;
        
        /// <summary>
        /// Returning null gives the remoting lease no expiry, so a proxy held in another domain
        /// keeps working however long it sits idle.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Does nothing: disposing the wrapper leaves the inner parser alive and usable.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
