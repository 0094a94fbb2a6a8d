using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using log4net;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Index of chat messages keyed by message id. Writes go through a tracking writer, and each
    /// search first waits until the searcher reflects the latest write. Paged searches keep their
    /// position per (search id, person id).
    /// </summary>
    public class MessageSearchIndex : IMessageSearchIndex
    {
        private readonly PerFieldAnalyzerWrapper _analyzer;
        private readonly FSDirectory _index;
        private readonly IndexWriter _writer;
        private readonly SearchIndexCommiter _commiter;
        private readonly Func<Guid, Task<INMessage>> _getMessage;

        private readonly TrackingIndexWriter _trackingIndexWriter;
        private readonly SearcherManager _searcherManager;
        private readonly ControlledRealTimeReopenThread<IndexSearcher> _reopenThread;

        /// <summary>
        /// Maps (search id passed to Search, person id) to the last hit of the previous page, which
        /// is the SearchAfter anchor for the next page. An empty page stores null.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid userId, int personId), ScoreDoc> _searches;
        /// <summary>
        /// Writer generation that reads must wait for. It is raised by each update and replaced by
        /// Clear.
        /// </summary>
        private long _reopenToken;
        private bool _isDisposed;
        private readonly ILog _logger = LogManager.GetLogger(typeof(MessageSearchIndex));
        private readonly object _locker = new object();

        public MessageSearchIndex(string indexDirectory, IIndexFactory indexFactory, Func<Guid, Task<INMessage>> getMessage, bool fixIndex = false)
        {
            // Id, ChatId and ServerDate are indexed as single keyword terms. The Id field must be,
            // because UpdateSingleMessage replaces documents by an exact Id term. Every other
            // field goes through EnRuAnalyzer.
            _analyzer = new PerFieldAnalyzerWrapper(new EnRuAnalyzer(), new Dictionary<string, Analyzer>
            {
                {"DMessage.Id", new KeywordAnalyzer()},
                {"DMessage.ChatId", new KeywordAnalyzer()},
                {"DMessage.ServerDate", new KeywordAnalyzer()}
            });
            _index = indexFactory.Create(indexDirectory, fixIndex, _logger);
            _writer = indexFactory.CreateWriter(_index, _analyzer);
            // Commits are left to the commiter; writes only signal activity to it.
            _commiter = new SearchIndexCommiter(new IndexWriterWrapper(_writer), 5000, 2000);

            _getMessage = getMessage;
            _searches = new ConcurrentDictionary<(Guid userId, int personId), ScoreDoc>();

            _trackingIndexWriter = new TrackingIndexWriter(_writer);
            // Searchers are opened from the writer with deletes applied, so searches see updates
            // before they are committed.
            _searcherManager = new SearcherManager(_writer, true, null);
            // Arguments are max and min staleness in seconds. A waiting search gets a reopen
            // within about 0.01 s; otherwise reopens are at most 3 s apart.
            _reopenThread = new ControlledRealTimeReopenThread<IndexSearcher>(_trackingIndexWriter, _searcherManager, 3.0, 0.01);
            _reopenThread.Start();
        }

        public Analyzer Analyzer => _analyzer;

        public string IndexFolder => _index.Directory.FullName;

        public void Clear()
        {
            // The DeleteAll generation becomes the wait target, so the next search cannot see
            // deleted documents. The commit persists the deletion at once instead of waiting for
            // the commiter.
            _reopenToken = _trackingIndexWriter.DeleteAll();
            _writer.Commit();
        }

        public event EventHandler OnCommit
        {
            add => _commiter.OnCommit += value;
            remove => _commiter.OnCommit -= value;
        }

        public ISearchResult Search(Guid searchId, int personId, Query query, Filter filter, Sort sort, int n)
        {
            var result = Execute(query, searcher => Search(searchId, personId, query, filter, sort, n, searcher));
            if (result is null) return SearchResult.Error();

            // Only successful searches move the anchor. A failed search leaves the previous page
            // position in place.
            _searches[(searchId, personId)] = result.Value.lastScoreDoc;
            return result.Value.searchResult;
        }

        /// <summary>
        /// Stateless paging: the caller keeps the anchor. A null anchor gives the first page.
        /// lastDoc is null for an empty page or when the last hit is not a FieldDoc.
        /// </summary>
        public (ISearchResult searchResult, FieldDoc lastDoc) SearchAfter(Query query, Filter filter, Sort sort, int n, FieldDoc after)
        {
            var result = Execute(query, searcher => after != null
                    ? searcher.SearchAfter(after, query, filter, n, sort)
                    : searcher.Search(query, filter, n, sort));
            if (result is null) return (SearchResult.Error(), null);
            return (result.Value.searchResult, result.Value.lastScoreDoc as FieldDoc);
        }

        // Shared acquire/search/release tail used by both search overloads.
        // Any failure degrades to null (mapped to SearchResult.Error by the callers);
        // errors are logged together with the structured query.
        private (ISearchResult searchResult, ScoreDoc lastScoreDoc)? Execute(Query query, Func<IndexSearcher, TopDocs> search)
        {
            // Wait until the searcher reflects the most recent write before acquiring it.
            var searchToken = Volatile.Read(ref _reopenToken);

            // Waiting searches are serialised, so only one thread at a time blocks here.
            lock (_locker) _reopenThread.WaitForGeneration(searchToken);

            IndexSearcher searcher = null;
            try
            {
                searcher = _searcherManager.Acquire();
                var docs = search(searcher);

                var scoreDocs = docs.ScoreDocs;
                var ids = new List<Guid>(scoreDocs.Length);
                foreach (var sc in scoreDocs)
                {
                    var d = searcher.Doc(sc.Doc);
                    ids.Add(new Guid(d.Get("DMessage.Id")));
                }
                // TotalHits counts all matches, not just this page. The last ScoreDoc is null when
                // the page is empty.
                return (new SearchResult(ids, docs.TotalHits), scoreDocs.LastOrDefault());
            }
            catch (ObjectDisposedException e)
            {
                // The searcher's reader was closed concurrently; it is not an error.
                _logger.Debug("Message search on a closing index", e);
                return null;
            }
            catch (Exception e)
            {
                _logger.Error($"Message search failed: {SearchDiagnostics.Describe(query)}", e);
                return null;
            }
            finally
            {
                // Every Acquire is matched by a Release, including on failure. Stored fields are
                // read before release, while the reader is still held.
                if (searcher != null) _searcherManager.Release(searcher);
            }
        }

        /// <summary>
        /// Drops the person's anchors across all searches, so their next Search on any search id
        /// starts at the first page.
        /// </summary>
        public void ClearLastSearchedDocumets(int personId)
        {
            var keys = _searches.Where(x => x.Key.personId == personId).ToList();
            foreach (var key in keys)
                _searches.TryRemove(key.Key, out _);
        }

        private TopDocs Search(Guid searchId, int personId, Query query, Filter filter, Sort sort, int n, IndexSearcher searcher)
        {
            // An anchor only makes sense with the same query and sort that produced it.
            if (_searches.TryGetValue((searchId, personId), out var lastScoreDoc))
                return searcher.SearchAfter(lastScoreDoc, query, filter, n, sort);

            return searcher.Search(query, filter, n, sort);
        }

        public async Task UpdateAsync(INMessage message)
        {
            // For a forwarded message this resolves to the original's id and date, so it
            // overwrites the original's entry.
            var (msgId, serverDate) = await GetMessagesFieldsAsync(message);

            // Guid.Empty means the original of a forward was not found. Nothing is written.
            if (msgId == Guid.Empty)
                return;

            // Other message types are never indexed. This check runs after the lookup, so a
            // forward of any of these types still resolves its original first.
            if (message.Type != MessageType.TextMessage &&
                message.Type != MessageType.MessageAnswer && 
                message.Type != MessageType.ForwardMessage)
                return;

            var textData = message.GetMessageData<DTextMessageData>();
            // Empty or missing text writes nothing and leaves any existing entry for this id
            // unchanged.
            if (textData?.Text == null || string.IsNullOrEmpty(textData.Text))
                return;

            // For a forward, id and date come from the original, while chat id and text come from
            // the message passed in.
            UpdateSingleMessage(msgId, serverDate, message.ChatId, textData.Text);
        }

        public void UpdateSingleMessage(Guid originId, DateTime? originServerDate, Guid chatId, string text)
        {
            var doc = new Document();
            doc.Fill(originId, originServerDate, chatId, text);

            // UpdateDocument deletes every document holding this Id term and then adds the new
            // one, so reindexing a message replaces it rather than duplicating it.
            var term = new Term("DMessage.Id", originId.ToString());
            // Record the most recent writer generation so the read path can wait until it is
            // reopened.
            var token = _trackingIndexWriter.UpdateDocument(term, doc);
            long previous = default;
            // Only moves the token forward, so writers finishing out of order cannot make a search
            // wait for an older generation.
            InterlockedEx.TryUpdateIfGreater(ref _reopenToken, token, out previous);

            _commiter.OnWriteActivity();
        }

        private async Task<(Guid messageId, DateTime? serverDate)> GetMessagesFieldsAsync(INMessage message)
        {
            var msgId = message.Id;
            var serverDate = message.ServerDate;

            // для пересланных сообщений надо происк/обновлять оригинальное
            if (message.Type == MessageType.ForwardMessage && message.RelatedMessageId.HasValue)
            {
                var originMessage = await _getMessage(message.RelatedMessageId.Value);
                // A forward whose original cannot be loaded is reported as Guid.Empty, and the
                // caller skips it.
                if (originMessage == null)
                    return (Guid.Empty, null);

                msgId = originMessage.Id;
                serverDate = originMessage.ServerDate;
            }

            return (msgId, serverDate);
        }
        
        /// <summary>
        /// Dispose order: the reopen thread and commiter stop before the searcher manager and
        /// writer they use, and the writer closes before its directory. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            _reopenThread.Dispose();
            _commiter.Dispose();
            _analyzer.Dispose();
            _searcherManager.Dispose();
            _writer.Dispose();
            _index.Dispose();

            _searches.Clear();
            _isDisposed = true;
        }
    }

    // Tokenizer that reads the whole input into one buffer, lowercases it (folding ё to е)
    // and emits:
    //   1. one phrase token covering the whole input (when len <= _maxLen)
    //   2. one token per word, in input order, followed by its Russian or English stem at
    //      the same position when the stem differs from the word
    //
    // The buffer is rebuilt on Reset().
    internal sealed class NormalizingPhraseAndWordsEnRuTokenizer : Tokenizer
    {
        /// <summary>
        /// Words longer than this are dropped, and input longer than this gets no phrase token.
        /// Example with "Running dogs": "running dogs" (0-12, +1), "running" (0-7, +0), "run" (+0),
        /// "dogs" (8-12, +1), "dog" (+0).
        /// </summary>
        private readonly int _maxLen;
        private readonly Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute _termAtt;
        private readonly Lucene.Net.Analysis.TokenAttributes.IOffsetAttribute _offsetAtt;
        private readonly Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute _posIncAtt;

        private char[] _text;
        private int _len;

        // scan state
        private bool _phraseTried;     // whether the whole-input phrase token has been considered
        private bool _phraseEmitted;   // whether the whole-input phrase token has been emitted
        private int _scan;             // current read position in _text
        private bool _firstWord;       // whether the next word emitted is the first one (posInc rule)
        private readonly Lucene.Net.Analysis.Ru.RussianLightStemmer _ru = new Lucene.Net.Analysis.Ru.RussianLightStemmer();
        private readonly Lucene.Net.Tartarus.Snowball.Ext.PorterStemmer _en = new Lucene.Net.Tartarus.Snowball.Ext.PorterStemmer();
        private bool _singleWordWhole;

        // Pending stem token: emitted right after its word at the same offsets with
        // positionIncrement=0 (synonym-style). Cleared after being emitted once.
        private bool _emitPending;
        private char[] _pendingBuf;
        private int _pendingLen;
        private int _pendingStart;
        private int _pendingEnd;
        private int _pendingPosInc; // 0 - synonym-style

        // scratch buffer for the stemmers (they work in place)
        private char[] _scratch;

        private const int InitialTextCapacity = 256;

        public NormalizingPhraseAndWordsEnRuTokenizer(TextReader input, int maxLen = 100)
            : base(input)
        {
            _maxLen = maxLen;
            _termAtt = AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
            _offsetAtt = AddAttribute<Lucene.Net.Analysis.TokenAttributes.IOffsetAttribute>();
            _posIncAtt = AddAttribute<Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute>();
        }

        public override bool IncrementToken()
        {
            ClearAttributes();

            // 1. Drain pending alternate (the stem of a previous word) if one is queued.
            //    Handled before phrase/scan so the alternate stays attached to its
            //    just-emitted origin token (same offsets, posinc=0) instead of being
            //    interleaved with subsequently-emitted tokens.
            if (_emitPending)
            {
                _emitPending = false;
                _termAtt.CopyBuffer(_pendingBuf, 0, _pendingLen);
                _offsetAtt.SetOffset(_pendingStart, _pendingEnd);
                _posIncAtt.PositionIncrement = _pendingPosInc;
                return true;
            }

            // 2. Emit the whole-input phrase token once per Reset if (and only if) the input
            //    is short enough to be worth a separate phrase entry.
            if (!_phraseTried)
            {
                _phraseTried = true;

                // Empty input yields no tokens.
                if (_len == 0) return false;

                if (_len <= _maxLen)
                {
                    _termAtt.CopyBuffer(_text, 0, _len);
                    _offsetAtt.SetOffset(0, _len);
                    _posIncAtt.PositionIncrement = 1;
                    _phraseEmitted = true;
                    return true;
                }

                // input longer than _maxLen: phrase emit skipped, per-word tokens everywhere.
                _phraseEmitted = false;
            }

            // 3. Walk the input, splitting by non-token chars and emitting one token per word.
            while (_scan < _len)
            {
                // skip non-token chars
                while (_scan < _len && !IsTokenChar(_text[_scan]))
                    _scan++;

                if (_scan >= _len)
                    break;

                var start = _scan;
                _scan++;
                while (_scan < _len && IsTokenChar(_text[_scan]))
                    _scan++;
                var end = _scan;

                var wordLen = end - start;
                // An over-long word is skipped whole, not truncated. The scan has already moved
                // past it.
                if (wordLen <= 0 || wordLen > _maxLen) continue;

                var posInc = GetWordPosInc();

                // When the phrase token already covers the whole input as a single word, only
                // the stem is emitted, and only if it differs from the word.
                if (_phraseEmitted && _singleWordWhole && start == 0 && end == _len)
                {
                    // Example: "Dogs" gives phrase "dogs" then only "dog" at the same position.
                    // "Hello" gives only the phrase.
                    if (TryEmitOnlyStemIfChanged(start, end, wordLen, posInc))
                        return true;
                    continue; // stem identical to surface form - skip, nothing new to emit
                }

                // For a Cyrillic-only word whose stem differs from its surface form, queue the
                // stem as an extra token at the same position (posinc=0, synonym-style).
                if (IsCyrillicOnlyWord(_text, start, end))
                {
                    EnsureScratch(wordLen);
                    Array.Copy(_text, start, _scratch, 0, wordLen);
                    // The stem is built in the scratch copy, so _text still holds the surface form
                    // emitted below.
                    var newLen = _ru.Stem(_scratch, wordLen);

                    var stemChanged = newLen != wordLen || !EqualsSlice(_text, start, _scratch, 0, wordLen);
                    if (stemChanged)
                        SchedulePending(_scratch, newLen, start, end);

                    _termAtt.CopyBuffer(_text, start, wordLen);
                    _offsetAtt.SetOffset(start, end);
                    _posIncAtt.PositionIncrement = posInc;
                    return true;
                }

                // The same for a Latin-only word with the English stemmer.
                if (IsLatinOnlyWord(_text, start, end))
                {
                    EnsureScratch(wordLen);
                    Array.Copy(_text, start, _scratch, 0, wordLen);

                    _en.SetCurrent(_scratch, wordLen);
                    var stemmed = _en.Stem();

                    // When Stem() reports no change, its buffer is ignored and no pending token is
                    // queued.
                    var buf = stemmed ? _en.CurrentBuffer : _scratch;
                    var cnt = stemmed ? _en.CurrentBufferLength : wordLen;

                    var stemChanged = stemmed && (cnt != wordLen || !EqualsSlice(_text, start, buf, 0, wordLen));
                    if (stemChanged)
                        SchedulePending(buf, cnt, start, end);

                    _termAtt.CopyBuffer(_text, start, wordLen);
                    _offsetAtt.SetOffset(start, end);
                    _posIncAtt.PositionIncrement = posInc;
                    return true;
                }

                _termAtt.CopyBuffer(_text, start, wordLen);
                _offsetAtt.SetOffset(start, end);
                _posIncAtt.PositionIncrement = posInc;
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            base.Reset();
            ReadAllAndNormalize();
            _phraseTried = false;
            _phraseEmitted = false;
            _scan = 0;
            _firstWord = true;
            _emitPending = false;
        }

        // The first word shares the position of the whole-input phrase token when one was
        // emitted.
        private int GetWordPosInc()
        {
            // Only the first word can get increment 0. The one-word path also uses up this
            // first-word turn when it emits nothing.
            if (_firstWord)
            {
                _firstWord = false;
                return _phraseEmitted ? 0 : 1;
            }
            return 1;
        }

        // Emit the word as its stemmed form only when that stem differs from the lowercased
        // surface form (otherwise the phrase token already covers it and an identical second
        // term would be wasteful). Returns false when the stem adds nothing.
        private bool TryEmitOnlyStemIfChanged(int start, int end, int wordLen, int posInc)
        {
            if (IsCyrillicOnlyWord(_text, start, end))
            {
                EnsureScratch(wordLen);
                Array.Copy(_text, start, _scratch, 0, wordLen);
                var newLen = _ru.Stem(_scratch, wordLen);
                var changed = newLen != wordLen || !EqualsSlice(_text, start, _scratch, 0, wordLen);
                if (!changed) return false;

                _termAtt.CopyBuffer(_scratch, 0, newLen);
                _offsetAtt.SetOffset(start, end);
                _posIncAtt.PositionIncrement = posInc;
                return true;
            }

            if (IsLatinOnlyWord(_text, start, end))
            {
                EnsureScratch(wordLen);
                Array.Copy(_text, start, _scratch, 0, wordLen);

                _en.SetCurrent(_scratch, wordLen);
                var stemmed = _en.Stem();
                if (!stemmed) return false;

                var buf = _en.CurrentBuffer;
                var cnt = _en.CurrentBufferLength;
                var changed = cnt != wordLen || !EqualsSlice(_text, start, buf, 0, wordLen);
                if (!changed) return false;

                _termAtt.CopyBuffer(buf, 0, cnt);
                _offsetAtt.SetOffset(start, end);
                _posIncAtt.PositionIncrement = posInc;
                return true;
            }

            return false;
        }

        // Read the whole input into _text and lowercase it in place, folding ё to е.
        private void ReadAllAndNormalize()
        {
            _len = 0;
            _singleWordWhole = true;

            EnsureText(InitialTextCapacity);

            while (true)
            {
                // The buffer is grown while full so Read is never asked for 0 chars. A 0 result
                // would end the loop early.
                if (_len == _text.Length)
                    EnsureText(_len + 1);

                // Read may return fewer chars than asked for. The loop stops only when it returns
                // 0.
                var got = m_input.Read(_text, _len, _text.Length - _len);
                if (got <= 0)
                    break;

                var end = _len + got;
                for (var i = _len; i < end; i++)
                {
                    var c = _text[i];
                    // One unsigned compare covers A-Z, because chars below 'A' wrap to large
                    // values. OR-ing with 32 lowercases ASCII.
                    if ((uint)(c - 'A') <= ('Z' - 'A'))
                        c = (char)(c | 32);
                    else if (c >= 'А' && c <= 'Я')
                        c = (char)(c + 32);
                    else if (c == 'Ё')
                        c = 'е';
                    else
                    {
                        c = char.ToLowerInvariant(c);
                        if (c == 'ё') c = 'е';
                    }
                    _text[i] = c;

                    // any non-token char clears the single-word flag
                    if (_singleWordWhole && !IsTokenChar(c))
                        _singleWordWhole = false;
                }
                _len = end;
            }
        }

        private void EnsureText(int needed)
        {
            if (_text == null)
            {
                // Example of growth: capacity 256 with 257 needed becomes 512.
                _text = new char[Math.Max(needed, InitialTextCapacity)];
                return;
            }

            if (_text.Length >= needed) return;

            // geometric growth to keep amortized O(1) per char even on long inputs
            var newLen = _text.Length;
            while (newLen < needed) newLen *= 2;
            Array.Resize(ref _text, newLen);
        }

        private void EnsureScratch(int len)
        {
            // Reallocates without copying; callers fill the buffer afterwards.
            if (_scratch == null || _scratch.Length < len)
                _scratch = new char[len];
        }

        private void EnsurePending(int len)
        {
            if (_pendingBuf == null || _pendingBuf.Length < len)
                _pendingBuf = new char[len];
        }

        private void SchedulePending(char[] stemBuf, int stemLen, int start, int end)
        {
            EnsurePending(stemLen);
            // The stem must be copied out because the scratch buffer and the stemmer's buffer are
            // reused by the next word before the pending token is emitted.
            Array.Copy(stemBuf, 0, _pendingBuf, 0, stemLen);
            _pendingLen = stemLen;
            _pendingStart = start;
            _pendingEnd = end;
            _pendingPosInc = 0;
            _emitPending = true;
        }

        private static bool IsTokenChar(char c)
        {
            // ASCII fast paths come first. Input is already lowercased here. A surrogate half
            // fails IsLetterOrDigit, so characters outside the BMP split words.
            if ((uint)(c - '0') <= 9) return true;
            if ((uint)(c - 'a') <= ('z' - 'a')) return true;
            return char.IsLetterOrDigit(c);
        }

        private static bool IsCyrillicOnlyWord(char[] buf, int start, int end)
        {
            for (var i = start; i < end; i++)
            {
                var ch = buf[i];
                // Digits or marks anywhere in the word make it non-Cyrillic, so it is emitted
                // unstemmed.
                if (!char.IsLetter(ch)) return false;
                if (!IsCyrillicLetter(ch)) return false;
            }
            // An empty range is not a word.
            return start < end;
        }

        private static bool IsLatinOnlyWord(char[] buf, int start, int end)
        {
            for (var i = start; i < end; i++)
            {
                var ch = buf[i];
                // Only lowercase a-z counts. Accented letters or digits leave the word unstemmed.
                if (ch < 'a' || ch > 'z') return false;
            }
            return start < end;
        }

        private static bool IsCyrillicLetter(char c)
        {
            // Cyrillic, Cyrillic Supplement, Cyrillic Extended-A and Extended-B blocks.
            return (c >= 0x0400 && c <= 0x04FF)
                || (c >= 0x0500 && c <= 0x052F)
                || (c >= 0x2DE0 && c <= 0x2DFF)
                || (c >= 0xA640 && c <= 0xA69F);
        }

        private static bool EqualsSlice(char[] a, int aOff, char[] b, int bOff, int len)
        {
            for (var i = 0; i < len; i++)
                if (a[aOff + i] != b[bOff + i]) return false;
            return true;
        }
    }
}
