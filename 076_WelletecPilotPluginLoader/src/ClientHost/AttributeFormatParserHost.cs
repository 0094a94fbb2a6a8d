/*
 * Exposes an IAttributeFormatParser through a host object: every parse, preview and formatting
 * member passes its arguments to the wrapped parser and returns that parser's result and out
 * values unchanged. The host keeps no state besides the one parser reference and does no checking
 * of its own. It can be disposed, but Dispose releases nothing, including the wrapped parser.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Collections.Generic;
    using SDK;

    public class AttributeFormatParserHost : IAttributeFormatParser, IDisposable
    {
        /// <summary>
        /// The only instance this host talks to; it is set once in the constructor and is never
        /// null afterwards.
        /// </summary>
        private readonly IAttributeFormatParser _attributeFormatParser;

        public AttributeFormatParserHost(IAttributeFormatParser attributeFormatParser)
        {
            // Null is rejected here, so none of the forwarding members needs its own null check on
            // the wrapped parser.
            _attributeFormatParser = attributeFormatParser ?? throw new ArgumentNullException(nameof(attributeFormatParser));
        }

        /// <summary>
        /// The wrapped parser decides whether parsing succeeds and what numeratorInfo holds on
        /// failure; the host only passes both back.
        /// </summary>
        public bool TryParseNumeratorDeclaration(string declaration, out IEnumerable<INumeratorInfo> numeratorInfo)
        {
            return _attributeFormatParser.TryParseNumeratorDeclaration(declaration, out numeratorInfo);
        }

        public bool TryParseReferenceBookConfiguration(string configuration, out IReferenceBookConfiguration referenceBookConfiguration)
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

        public string PreviewNumeratorFormat(string configuration, Dictionary<string, string> values)
        {
            return _attributeFormatParser.PreviewNumeratorFormat(configuration, values);
        }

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
        /// Read from the wrapped parser on every access rather than cached, so it always shows the
        /// parser's current value.
        /// </summary>
        public string DeferredNumeratorAttributeValuePrefix => _attributeFormatParser.DeferredNumeratorAttributeValuePrefix;

        /// <summary>
        /// Does nothing, so disposing the host leaves the wrapped parser untouched.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
