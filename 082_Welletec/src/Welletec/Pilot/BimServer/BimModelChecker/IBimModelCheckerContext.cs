/*
 * Defines the checker's input contract: a map from analytic schema id to parameters giving the
 * display name, instruction, folder, occurrence bounds and the applicability and requirement
 * search sets.
 */
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.BimModelChecker
{
    public interface IBimModelCheckerArguments
    {
        /// <summary>
        /// Each key becomes the SchemaId of the reported result.
        /// </summary>
        Dictionary<Guid, IBimModelCheckerParameters> AnalyticSchemaChecks { get; set; }
    }

    public interface IBimModelCheckerParameters
    {
        string Name { get; }

        string Instruction { get; }

        long MinOccures { get; set; }

        long MaxOccures { get; set; }

        List<BimModelCheckerSearchSetItemInstance> Applicabilities { get; }

        List<BimModelCheckerSearchSetItemInstance> Requirements { get; }

        Guid FolderId { get; }
    }
}
