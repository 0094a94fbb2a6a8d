/*
 * Holds the input for a model check: BimModelCheckerArguments maps each analytic schema id to a
 * BimModelCheckerParameters, whose Applicabilities select the elements to check and whose
 * Requirements each test those elements, while the name, instruction and folder id are copied into
 * the reported result.
 */
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.Bim.ParserCore;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.BimModelChecker
{
    public class BimModelCheckerParameters : IBimModelCheckerParameters
    {
        /// <summary>
        /// Both lists start empty, so the checker's Requirements.Any() call finds no requirements
        /// instead of a null list unless a caller assigns null.
        /// </summary>
        public BimModelCheckerParameters()
        {
            Requirements = new List<BimModelCheckerSearchSetItemInstance>();
            Applicabilities = new List<BimModelCheckerSearchSetItemInstance>();
        }

        public long MinOccures { get; set; } = -1;

        public long MaxOccures { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public string Instruction { get; set; } = string.Empty;

        public List<BimModelCheckerSearchSetItemInstance> Applicabilities { get; set; }

        public List<BimModelCheckerSearchSetItemInstance> Requirements { get; set; }

        public Guid FolderId { get; set; } = Guid.Empty;
    }

    public class BimModelCheckerArguments : IBimModelCheckerArguments
    {
        public BimModelCheckerArguments()
        {
        }

        public Dictionary<Guid, IBimModelCheckerParameters> AnalyticSchemaChecks { get; set; } = new Dictionary<Guid, IBimModelCheckerParameters>();
    }
}
