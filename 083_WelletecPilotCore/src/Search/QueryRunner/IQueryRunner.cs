/*
 * Evaluates a query against one Lucene document and lists the field names it reads.
 */
using System.Collections.Generic;
using Lucene.Net.Documents;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public interface IQueryRunner
    {
        bool Run(Document document);
        IEnumerable<string> ExtractFieldNames();
    }
}
