/*
 * Describes the outcome of one analytic schema check: its name, instruction, applicability and
 * successful requirement counts, and lists of node results grouped under string keys.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IAnalyticSchemaCheckResult
    {
        Guid Id { get; set; }
        int ApplicabilitySelectionCount { get; set; }
        int SuccessfulRequirementsCount { get; set; }
        string AnalyticSchemaName { get; set; }
        string Instruction { get; set; }

        IDictionary<string, IList<IBimModelCheckResult>> CheckResults { get; set; }
    }
}
