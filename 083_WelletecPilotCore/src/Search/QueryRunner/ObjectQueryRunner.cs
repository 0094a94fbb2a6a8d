/*
 * Runs a prepared query runner against a domain object by filling a new Lucene Document from it on
 * each call. CreateAnalyzer builds the analyzer for this: EnRuAnalyzer by default, and
 * KeywordAnalyzer for the id, parent id and context fields so each value stays a single token. The
 * listed tags field gets TagAnalyzer.
 */
using Welletec.Pilot.DataClasses;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Documents;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class ObjectQueryRunner
    {
        private readonly IQueryRunner _queryRunner;

        public ObjectQueryRunner(IQueryRunner queryRunner)
        {
            _queryRunner = queryRunner;
        }

        public static Analyzer CreateAnalyzer()
        {
            return new PerFieldAnalyzerWrapper(new EnRuAnalyzer(),
                new Dictionary<string, Analyzer>
                {
                    {"DObject.Id", new KeywordAnalyzer()},
                    {"DObject.ParentId", new KeywordAnalyzer()},
                    {"DObject.Context", new KeywordAnalyzer()},
                    {"Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243", new TagAnalyzer()}
                });
        }

        public bool Run(INObject obj)
        {
            var document = new Document();
            document.Fill(obj);
            return _queryRunner.Run(document);
        }
    }
}
