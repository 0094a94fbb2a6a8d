/*
 * Flag outcomes of signing. As powers of two they combine, e.g. SignatureExists | PackageConflict
 * = 2 + 4 = 6.
 */
using System;

namespace Welletec.Pilot.XpsRender.Signatures
{
    [Flags]
    public enum SignResult
    {
        NoMatchedSignRequest = 1,
        SignatureExists = 2,
        PackageConflict = 4,
        SignedSuccessfully = 8
    }
}
