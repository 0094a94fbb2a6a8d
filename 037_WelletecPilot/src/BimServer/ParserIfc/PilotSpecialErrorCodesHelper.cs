/*
 * Tells whether a set of detail codes includes any of three solid-creation failures: an unclosed
 * shell, a fallback to unconnected faces, or no data extracted for the solid.
 */
using Welletec.Pilot.BimServer.ParserCore;
using System;
using System.Collections.Generic;


namespace Welletec.Pilot.BimServer.ParserIfc
{
    public static class PilotSpecialErrorCodesHelper
    {
        private static readonly HashSet<PilotSpecialErrorCodes> SolidCreationErrorCodes = new HashSet<PilotSpecialErrorCodes>()
        {
            PilotSpecialErrorCodes.NotFullyClosedSolidForIfcClosedShell,
            PilotSpecialErrorCodes.FallenBackToUnconnectedSetOfFaces,
            PilotSpecialErrorCodes.FailedToExtractAnyDataForSolid,
        };

        public static bool HasSolidCreationErrorEquivalentCodes(ICollection<Enum> detailCodes)
        {
            foreach (var detailCode in detailCodes)
            {
                // Codes of other enum types are skipped, so only this enum's values can match.
                if (detailCode is PilotSpecialErrorCodes pilotSpecialErrorCode)
                {
                    if (SolidCreationErrorCodes.Contains(pilotSpecialErrorCode))
                        return true;
                }
            }

            return false;
        }
    }
}
