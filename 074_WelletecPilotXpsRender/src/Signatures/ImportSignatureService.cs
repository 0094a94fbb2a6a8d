/*
 * Turns signature files on disk into ImportedSignature records. Each existing path is read whole
 * and parsed as CMS signed data, and every signer in it becomes its own detached signature, with a
 * fresh id, the source path, and the short id, key algorithm and CAdES type taken from that
 * detached signature. Missing paths are skipped silently and files that fail to parse are logged
 * and skipped, so the result can be shorter than the path list or empty. A file with three signers
 * gives three records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Cms;
using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.Common.Signatures;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Reads the signatures kept in signature files (.sig): a file that holds several signers is
    /// split into one detached signature a signer.
    /// </summary>
    public class ImportSignatureService : ISignatureImportService
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ImportSignatureService));

        public IList<ImportedSignature> GetSignatures(IList<string> paths, bool onlySplitted = false)
        {
            var result = new List<ImportedSignature>();
            foreach (var path in paths)
            {
                if (!File.Exists(path))
                    continue;

                CmsSignedData cms;
                try
                {
                    cms = new CmsSignedData(AttachedSignature.ToDer(File.ReadAllBytes(path)));
                }
                catch (Exception e)
                {
                    _logger.Warn($"Not a signature file: {path}", e);
                    continue;
                }

                // A signature that carries its document is no detached one.
                if (onlySplitted && cms.SignedContent != null)
                    continue;

                var signedData = SignedData.GetInstance(cms.ContentInfo.Content);
                // The SignedData structure is read once per file and shared by every signer's
                // detached signature.
                foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
                {
                    var detached = DetachedSignature.Create(signedData, signer.ToSignerInfo());
                    result.Add(new ImportedSignature(Guid.NewGuid(), detached.ToBase64(), path)
                    {
                        ShortSignId = AttachedSignature.GetShortId(detached.Encoded),
                        PublicKeyOid = detached.PublicKeyOid,
                        CadesType = detached.CadesType
                    });
                }
            }

            return result;
        }
    }
}
