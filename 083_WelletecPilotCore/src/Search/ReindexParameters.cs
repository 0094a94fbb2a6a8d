/*
 * Carries two reindex flags, one for objects and one for messages, alongside the object and
 * message search indexes.
 */
namespace Welletec.Pilot.Core.Search
{
    public class ReindexParameters : IReindexParameters
    {
        public bool NeedReindexObjects { get; set; }
        public bool NeedReindexMessages { get; set; }
        public IObjectSearchIndex ObjectSearchIndex { get; set; }
        public IMessageSearchIndex MessageSearchIndex { get; set; }
    }
}
