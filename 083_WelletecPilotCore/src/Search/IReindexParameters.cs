/*
 * Says whether objects and messages need reindexing and exposes both search indexes.
 */
namespace Welletec.Pilot.Core.Search
{
    public interface IReindexParameters
    {
        bool NeedReindexObjects { get; }
        bool NeedReindexMessages { get; }

        IObjectSearchIndex ObjectSearchIndex { get; }

        IMessageSearchIndex MessageSearchIndex { get; }
    }
}
