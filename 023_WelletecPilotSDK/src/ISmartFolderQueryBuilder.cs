/*
 * Builds a smart folder query by chaining filter methods, each of which returns the builder. The
 * filters cover search mode, plain or quoted keywords, types, state, authors and creation dates.
 * The preset date filters take no arguments, so their bounds come from the implementation.
 * WithCreatedInRange takes explicit bounds, and its parameters are named as UTC times.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ISmartFolderQueryBuilder
    {
        ISmartFolderQueryBuilder WithSearchMode(SearchMode searchMode);
        ISmartFolderQueryBuilder WithKeyword(string keyword);
        ISmartFolderQueryBuilder WithQuotedKeyword(string keyword);
        ISmartFolderQueryBuilder WithType(int typeId);
        ISmartFolderQueryBuilder WithState(ObjectState state);
        ISmartFolderQueryBuilder WithTypes(IEnumerable<int> typeIds);
        ISmartFolderQueryBuilder WithAuthor(int authorId);
        ISmartFolderQueryBuilder WithAuthors(IEnumerable<int> authorIds);
        ISmartFolderQueryBuilder WithCreatedToday();
        ISmartFolderQueryBuilder WithCreatedYesterday();
        ISmartFolderQueryBuilder WithCreatedThisWeek();
        ISmartFolderQueryBuilder WithCreatedLastWeek();
        ISmartFolderQueryBuilder WithCreatedThisMonth();
        ISmartFolderQueryBuilder WithCreatedLastMonth();
        ISmartFolderQueryBuilder WithCreatedThisYear();
        ISmartFolderQueryBuilder WithCreatedLastYear();
        ISmartFolderQueryBuilder WithCreatedInRange(DateTime fromUtc, DateTime toUtc);
    }
}
