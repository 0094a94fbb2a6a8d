/*
 * Assembles a smart-folder search string by appending tokens to the `_searchString` buffer
 * inherited from `QueryBuilderBase`. Every `With` method writes a token alias, a whitespace alias
 * and a value, then returns the same builder so calls can be chained. The order of calls is the
 * order in which tokens appear in the string. The keyword and type filters hand off to base-class
 * helpers. Nothing here clears the buffer, so calling a method twice writes its token twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Holds no state of its own; every method shares and extends the single base-class buffer.
    /// </summary>
    public class SmartFolderQueryBuilder : QueryBuilderBase, ISmartFolderQueryBuilder
    {
        /// <summary>
        /// Writes the mode token followed by one preset alias. Unlike the author and created
        /// tokens, it closes with whitespace rather than an end alias.
        /// </summary>
        public ISmartFolderQueryBuilder WithSearchMode(SearchMode searchMode)
        {
            _searchString.Append(SearchTokenAliases.SearchModeAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            // A combined value such as `Files | Attributes` matches only this branch, because the
            // two equality checks below fail for it. `Files` alone matches only the third branch.
            // A value with neither flag matches none of them, leaving the token with nothing
            // between its two whitespace aliases.
            if (searchMode.HasFlag(SearchMode.Files) && searchMode.HasFlag(SearchMode.Attributes))
                _searchString.Append(SearchPresetItemAliases.FilesAndAttributes);
            if (searchMode == SearchMode.Attributes)
                _searchString.Append(SearchPresetItemAliases.Attributes);
            if (searchMode == SearchMode.Files)
                _searchString.Append(SearchPresetItemAliases.Files);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        /// <summary>
        /// Passes the keyword to `SetKeyword` unchanged; this method adds no token or separator of
        /// its own.
        /// </summary>
        public ISmartFolderQueryBuilder WithKeyword(string keyword)
        {
            SetKeyword(keyword);
            return this;
        }

        /// <summary>
        /// Same as `WithKeyword`, but routed through `SetQuotedKeyword`.
        /// </summary>
        public ISmartFolderQueryBuilder WithQuotedKeyword(string keyword)
        {
            SetQuotedKeyword(keyword);
            return this;
        }

        /// <summary>
        /// Passes the single type id to `SetType`; `WithTypes` is the list counterpart.
        /// </summary>
        public ISmartFolderQueryBuilder WithType(int typeId)
        {
            SetType(typeId);
            return this;
        }

        /// <summary>
        /// Writes the state token and the `ObjectState` value directly through `Append`. Like the
        /// search mode, it closes with whitespace only and no end alias.
        /// </summary>
        public ISmartFolderQueryBuilder WithState(ObjectState state)
        {
            _searchString.Append(SearchTokenAliases.StateTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(state);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        /// <summary>
        /// Hands the whole sequence to `SetTypes`, which decides how the ids are joined.
        /// </summary>
        public ISmartFolderQueryBuilder WithTypes(IEnumerable<int> typeIds)
        {
            SetTypes(typeIds);
            return this;
        }

        /// <summary>
        /// Writes a one-id author token in the same shape as `WithAuthors` with one element: token,
        /// whitespace, id, end alias, whitespace.
        /// </summary>
        public ISmartFolderQueryBuilder WithAuthor(int authorId)
        {
            _searchString.Append(SearchTokenAliases.AuthorTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(authorId);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        /// <summary>
        /// Joins author ids with separator-plus-whitespace between items but not after the last
        /// one.
        /// </summary>
        public ISmartFolderQueryBuilder WithAuthors(IEnumerable<int> authorIds)
        {
            // Materialising the sequence enumerates it only once and gives the length needed to
            // detect the last item. A null argument makes `ToArray` throw before anything is
            // appended.
            var array = authorIds.ToArray();
            _searchString.Append(SearchTokenAliases.AuthorTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            for (int index = 0; index < array.Length; ++index)
            {
                _searchString.Append(array[index]);
                // For ids 3, 7, 9 this yields `3`, separator, whitespace, `7`, separator,
                // whitespace, `9`. An empty sequence skips the loop, so the author token is
                // followed directly by the end alias.
                if (index != array.Length - 1)
                {
                    _searchString.Append(SearchTokenAliases.SeparatorAlias);
                    _searchString.Append(SearchTokenAliases.WhitespaceAlias);
                }
            }
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        /// <summary>
        /// The created-date shortcuts down to `WithCreatedLastYear` share one shape: created token,
        /// whitespace, one relative-period alias, end alias, whitespace. They differ only in which
        /// alias is written.
        /// </summary>
        public ISmartFolderQueryBuilder WithCreatedToday()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.TodayAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedYesterday()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.YesterdayAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedThisWeek()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.ThisWeekAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedLastWeek()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.LastWeekAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedThisMonth()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.ThisMonthAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedLastMonth()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.LastMonthAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedThisYear()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.ThisYearAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        public ISmartFolderQueryBuilder WithCreatedLastYear()
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.LastYearAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }

        /// <summary>
        /// Writes an explicit created-date range as two `yyyy-MM-dd` dates joined by the range
        /// alias. The time of day is dropped, so two instants on the same calendar day give the
        /// same text. Neither the order of the two dates nor their `Kind` is checked, so a reversed
        /// range is written as given.
        /// </summary>
        public ISmartFolderQueryBuilder WithCreatedInRange(DateTime fromUtc, DateTime toUtc)
        {
            _searchString.Append(SearchTokenAliases.CreatedTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(fromUtc.ToString("yyyy-MM-dd"));
            _searchString.Append(SearchTokenAliases.DateRangeTokenAlias);
            _searchString.Append(toUtc.ToString("yyyy-MM-dd"));
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }
    }
}
