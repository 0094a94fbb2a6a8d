using Lucene.Net.Analysis.Tokenattributes;

namespace Welletec.Pilot.Core.Search
{
    internal interface IStemmer
    {
        /// <summary>
        /// Returns true and sets result when a stemmed form exists.
        /// </summary>
        bool Stem(ITermAttribute termAttribute, out string result);
    }
}
