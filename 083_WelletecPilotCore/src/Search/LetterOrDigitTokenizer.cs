using System.IO;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Any character that is not a letter or digit ends a token, so "A-12.b" yields "A", "12" and
    /// "b".
    /// </summary>
    internal sealed class LetterOrDigitTokenizer : CharTokenizer
    {
        /// <summary>
        /// Creates a new <see cref="LetterOrDigitTokenizer"/> instance
        /// </summary>
        public LetterOrDigitTokenizer(LuceneVersion matchVersion, TextReader input)
            : base(matchVersion, input)
        {
        }

        /// <summary>
        /// Creates a new <see cref="LetterOrDigitTokenizer"/> instance
        /// </summary>
        public LetterOrDigitTokenizer(LuceneVersion matchVersion, AttributeSource.AttributeFactory factory, TextReader input)
            : base(matchVersion, factory, input)
        {
        }

        /// <summary>
        /// Collects only characters which satisfy
        /// <see cref="char.IsLetterOrDigit(char)"/>.
        /// </summary>
        protected override bool IsTokenChar(int c)
        {
            return char.IsLetterOrDigit((char)c);
        }
    }
}
