/*
 * Checks one object against a prepared search query: Run looks up the object by id in the
 * projections repository and hands the object's Source to the wrapped query runner.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.Core.Search.QueryRunner;
using Lucene.Net.Analysis;

namespace Welletec.Pilot.Client.Search.QueryRunner
{
    public class ClientObjectQueryRunner : IObjectQueryRunner
    {
        private readonly ObjectQueryRunner _queryRunner;
        private readonly IProjectionsRepository _repository;
        private Analyzer _analyzer;

        public ClientObjectQueryRunner(ObjectQueryRunner queryRunner, IProjectionsRepository repository, Analyzer analyzer)
        {
            _queryRunner = queryRunner;
            _repository = repository;
            _analyzer = analyzer;
        }

        /// <summary>
        /// Only the analyzer is released here. Setting it to null makes a second Dispose a no-op.
        /// The query runner and repository are left to their owner.
        /// </summary>
        public void Dispose()
        {
            _analyzer?.Dispose();
            _analyzer = null;
        }

        public bool Run(Guid id)
        {
            var obj = _repository.GetObject(id);

            // An id the repository does not know counts as not matching, so the wrapped runner is
            // never called.
            if (obj == null)
                return false;

            return _queryRunner.Run(obj.Source);
        }
    }
}
