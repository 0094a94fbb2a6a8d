/*
 * Holds the value checks reported as conflicts; an empty list means nothing clashed.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    public class AttributeUniquenessCheckingResults
    {
        public List<ValueCheckingResult> Results { get; } = new List<ValueCheckingResult>();
    }
}
