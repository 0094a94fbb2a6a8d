/*
 * Loads imported signatures from file paths; the optional flag narrows which ones are returned.
 */
using Welletec.Pilot.ClientCore.Signature;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignatureImportService
    {
        IList<ImportedSignature> GetSignatures(IList<string> paths, bool onlySplitted = false); 
    }
}
