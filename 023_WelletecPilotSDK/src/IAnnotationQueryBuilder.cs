/*
 * Fluent annotation query: each With method returns the builder, so keyword, quoted keyword, type
 * id and current-version filters chain in one expression.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IAnnotationQueryBuilder
    {
        IAnnotationQueryBuilder WithKeyword(string keyword);
        IAnnotationQueryBuilder WithQuotedKeyword(string keyword);
        IAnnotationQueryBuilder WithType(int typeId);
        IAnnotationQueryBuilder WithTypes(IEnumerable<int> typeIds);
        IAnnotationQueryBuilder WithCurrentVersion();
    }
}
