/*
 * Settable pair of an element-book description and its auto-fill settings; both start null.
 */
namespace Welletec.Pilot.PluginObjects.SingleDomainObjects
{
    using SDK;

    public class PluginElementBookConfiguration : IElementBookConfiguration
    {
        public IElementBookDescription Description { get; set; }

        public IElementBookAutoFill AutoFill { get; set; }
    }
}
