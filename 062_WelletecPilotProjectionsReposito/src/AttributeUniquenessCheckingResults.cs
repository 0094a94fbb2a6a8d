/*
 * Collects ValueCheckingResult entries in a list that starts empty and is filled by callers.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class AttributeUniquenessCheckingResults
    {
        public List<ValueCheckingResult> Results { get; } = new List<ValueCheckingResult>();
    }
}
