using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Snowball;
using Lucene.Net.Tartarus.Snowball.Ext;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Text analyser for mixed English and Russian text. Words are split on white space and
    /// lower-cased; TokenizerFilter keeps each whole word as a keyword and adds its letter and
    /// digit runs, and those runs are stemmed by the English and then the Russian stemmer. Each
    /// stemmer only changes words of its own alphabet.
    /// </summary>
    public sealed class EnRuAnalyzer : Analyzer
    {
        private static readonly LuceneVersion MatchVersion = LuceneVersion.LUCENE_48;

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var source = new WhitespaceTokenizer(MatchVersion, reader);
            TokenStream result = new LowerCaseFilter(MatchVersion, source);
            result = new TokenizerFilter(result);
            result = new SnowballFilter(result, new EnglishStemmer());
            result = new SnowballFilter(result, new RussianStemmer());
            return new TokenStreamComponents(source, result);
        }
    }
}
