// Stand-in for NSspi.Contexts.ContextAttrib (the NSspi wrapper over Windows SSPI, not served by
// any registry). The flag values are the SSPI ASC_REQ_* and ISC_REQ_* request flags.
using System;

namespace NSspi.Contexts
{
    [Flags]
    public enum ContextAttrib
    {
        Zero = 0,
        Delegate = 0x00000001,
        MutualAuth = 0x00000002,
        ReplayDetect = 0x00000004,
        SequenceDetect = 0x00000008,
        Confidentiality = 0x00000010,
        Connection = 0x00000800,
        InitIntegrity = 0x00010000,
        AcceptIntegrity = 0x00020000
    }
}
