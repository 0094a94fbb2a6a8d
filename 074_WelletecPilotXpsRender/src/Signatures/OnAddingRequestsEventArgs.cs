/*
 * Carries one public flag, HasSignatures, as event data.
 */
using System;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class OnAddingRequestsEventArgs : EventArgs
    {
        public bool HasSignatures;
    }
}
