/*
 * Formats a numerator template over an object's attributes: {Counter:D5} pads 7 to 00007,
 * {Code,-4} left-aligns AB in four columns, doubled braces give one literal brace, and an unknown
 * keyword stays as written unless SubstituteEmptyValues is set, which replaces it with nothing.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.Core.Numerators;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class NumeratorFormatTests
    {
        [Fact]
        public void Template_fills_attributes_with_format_and_alignment_and_keeps_escaped_braces()
        {
            var obj = new DObject();
            obj.Attributes["Counter"] = 7;
            obj.Attributes["Code"] = "AB";
            var formatter = new Formatter<INObject>(new NumeratorKeywordProviderAggregator<INObject>(new[] { new AttributeKeywordProvider() }));
            const string template = "INV-{Counter:D5}/{Code,-4}|{{x}}-{Missing}";

            Assert.Equal("INV-00007/AB  |{x}-{Missing}", formatter.Format(obj, template));
            formatter.SubstituteEmptyValues = true;
            Assert.Equal("INV-00007/AB  |{x}-", formatter.Format(obj, template));
        }
    }
}
