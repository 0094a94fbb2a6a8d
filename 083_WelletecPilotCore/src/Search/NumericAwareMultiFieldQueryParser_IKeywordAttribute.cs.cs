/*
 * Lucene token attribute that exposes a read-write Keyword flag.
 */
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    public interface IKeywordAttribute : IAttribute
    {
        bool Keyword { get; set; }
    }
}
