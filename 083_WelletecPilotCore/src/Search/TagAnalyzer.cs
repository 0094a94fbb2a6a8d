using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Analyser of the task tag field: a tag is split into its runs of letters and digits, which
    /// are lower-cased and not stemmed, so a tag is found by any of its words in any case.
    /// </summary>
    public sealed class TagAnalyzer : Analyzer
    {
        private static readonly LuceneVersion MatchVersion = LuceneVersion.LUCENE_48;

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var source = new LetterOrDigitTokenizer(MatchVersion, reader);
            return new TokenStreamComponents(source, new LowerCaseFilter(MatchVersion, source));
        }
    }
}
