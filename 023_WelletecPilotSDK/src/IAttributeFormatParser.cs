/*
 * Parses attribute configuration strings and fills format templates. The TryParse methods use the
 * bool-plus-out pattern, and the other methods return strings built from value dictionaries.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IAttributeFormatParser
    {
        /// <summary>
        /// Returns false when the declaration does not parse; by the usual Try pattern the out
        /// value is then not to be relied on.
        /// </summary>
        bool TryParseNumeratorDeclaration(string declaration, out IEnumerable<INumeratorInfo> numeratorInfo);
        bool TryParseReferenceBookConfiguration(string configuration, out IReferenceBookConfiguration referenceBookConfiguration);
        bool TryParseElementBookConfiguration(string configuration, out IElementBookConfiguration elementBookConfiguration);
        bool TryParseUserStateConfiguration(string configuration, out IUserStateConfiguration userStateConfiguration);
        /// <summary>
        /// Values here are keyed strings mapped to strings, while the fill and format methods below
        /// take object values.
        /// </summary>
        string PreviewNumeratorFormat(string configuration, Dictionary<string, string> values);
        /// <summary>
        /// Also needs the type id alongside the selected numerator attribute value and the values.
        /// </summary>
        string FillNumeratorFormatKeywords(string selectedNumeratorAttrValue, Dictionary<string, object> values, int typeId);
        string AttributesFormat(string format, Dictionary<string, object> attributes);
        string GetAttributeFormat(string configuration);
        string GetAttributeFormatCulture(string configuration);
        /// <summary>
        /// Prefix string exposed for numerator attribute values, so callers can compare the start
        /// of a value against it.
        /// </summary>
        string DeferredNumeratorAttributeValuePrefix { get; }
    }
}
