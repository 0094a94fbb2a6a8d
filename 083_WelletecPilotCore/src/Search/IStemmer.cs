/*
 * Contract that maps a Lucene term attribute to an output string and a bool result.
 */
using Lucene.Net.Analysis.TokenAttributes;

namespace Welletec.Pilot.Core.Search
{
    internal interface IStemmer
    {
        bool Stem(ICharTermAttribute termAttribute, out string result);
    }
}
