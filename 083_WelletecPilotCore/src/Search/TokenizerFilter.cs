/*
 * A Lucene token filter that passes each incoming token on, flagged as a keyword, and then emits
 * one extra token for each run of letters or digits inside it. The runs are found when the
 * original token is read and are queued as offsets into its term. Later calls restore the original
 * token's captured state and cut each run out of it.
 */
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    internal sealed class TokenizerFilter : TokenFilter
    {
        private readonly ICharTermAttribute _termAtt;
        private readonly IOffsetAttribute _offsetAtt;
        private readonly IPositionIncrementAttribute _posIncrementAtt;
        private readonly IKeywordAttribute _keywordAtt;

        /// <summary>
        /// The state of the original token, restored before each sub-token so that term and offsets
        /// are always cut from the original text.
        /// </summary>
        private State _capturedState;
        private readonly Queue<TokenOffset> _offsets = new Queue<TokenOffset>();
        private bool _samePosition;

        private struct TokenOffset
        {
            public int Start;
            public int End;
        }

        public TokenizerFilter(TokenStream input)
            : base(input)
        {
            _termAtt = AddAttribute<ICharTermAttribute>();
            _offsetAtt = AddAttribute<IOffsetAttribute>();
            _posIncrementAtt = AddAttribute<IPositionIncrementAttribute>();
            _keywordAtt = AddAttribute<IKeywordAttribute>();
        }

        public override bool IncrementToken()
        {
            if (_offsets.Any())
            {
                var offset = _offsets.Dequeue();
                RestoreState(_capturedState);
                // The offsets are relative to the original term, so the restored buffer must be
                // sliced before it is overwritten.
                var term = _termAtt.Subsequence(offset.Start, offset.End - offset.Start);
                _termAtt.SetEmpty().Append(term);
                // For example, "foo-bar" at start offset 10 yields "foo" with offsets 10–13 and
                // "bar" with offsets 14–17.
                _offsetAtt.SetOffset(_offsetAtt.StartOffset + offset.Start, _offsetAtt.StartOffset + offset.End);
                // Only the first sub-token shares the original's position. Each later one advances
                // by one.
                _posIncrementAtt.PositionIncrement = _samePosition ? 0 : 1;
                _samePosition = false;
                return true;
            }

            if (!m_input.IncrementToken()) return false;

            var buffer = _termAtt.Buffer;
            var start = -1;
            for (var i = 0; i < _termAtt.Length; i++)
            {
                var isLetterOrDigit = char.IsLetterOrDigit(buffer[i]);
                if (start == -1 & isLetterOrDigit)
                {
                    start = i;
                }
                if (start != -1 && !isLetterOrDigit)
                {
                    var lwlTokenOffset = new TokenOffset { Start = start, End = i };
                    _offsets.Enqueue(lwlTokenOffset);
                    start = -1;
                }
            }

            // A run that reaches the end of the term is closed at the term length.
            if (start != -1)
            {
                var lwlTokenOffset = new TokenOffset { Start = start, End = _termAtt.Length };
                _offsets.Enqueue(lwlTokenOffset);
            }

            // The state is captured before the keyword flag is set, so sub-tokens keep the input's
            // own flag.
            _capturedState = CaptureState();
            _keywordAtt.IsKeyword = true;
            _samePosition = true;
            return true;
        }

        public override void End()
        {
            base.End();
            // Clearing here keeps pending runs and the position flag from carrying into a reused
            // stream.
            _offsets.Clear();
            _samePosition = false;
        }
    }
}
