/*
 * Pairs an element book description with its auto-fill settings; IAttributeFormatParser outputs
 * it.
 */
namespace Welletec.Pilot.SDK
{
    public interface IElementBookConfiguration
    {
        IElementBookDescription Description { get; }
        IElementBookAutoFill AutoFill { get; }
    }
}
