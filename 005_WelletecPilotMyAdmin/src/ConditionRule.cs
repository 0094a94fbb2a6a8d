/*
 * Pairs a keyword with a predicate over org-structure node view models.
 */
using System;

namespace Welletec.Pilot.MyAdmin
{
    public class ConditionRule
    {
        public string Keyword { get; set; }

        public Func<OrgStructureNodeViewModel, bool> Condition { get; set; }
    }
}
