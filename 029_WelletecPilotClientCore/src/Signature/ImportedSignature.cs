/*
 * Holds one imported signature: its request id, raw bytes and source file path, plus signer
 * details whose setters raise property-change notifications for bound views. The signature's MD5
 * is computed on demand and cached, and GetDSignatureRequest turns the current state into a
 * request record.
 */
using System;
using System.IO;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.Signature
{
    public class ImportedSignature : PropertyChangedBase
    {
        public const string TS_POSTFIX = "TS";

        private string _signDate;
        private string _signerName;
        private string _signerRole;
        private Md5 _md5Hsh;

        /// <summary>
        /// These three are set only in the constructor, which stores the given values without null
        /// checks; Signature keeps the caller's array reference.
        /// </summary>
        public Guid RequestId { get; }
        public byte[] Signature { get; }
        public string FilePath { get; }
        public string PublicKeyOid { get; set; }
        public CadesType CadesType { get; set; }
        public string ShortSignId { get; set; }

        public string SignerName
        {
            get { return _signerName; }
            set
            {
                _signerName = value;
                // The notified name is a string literal, so it must be updated if the property is
                // renamed. The event is raised even when the value is unchanged.
                NotifyOfPropertyChange("SignerName");
            }
        }

        public string SignDate
        {
            get
            {
                if (string.IsNullOrEmpty(_signDate)) return string.Empty;
                // Relies on the enum's numeric order: CadesXLT1 and every later value get
                // the postfix, e.g. "12:00" is shown as "12:00 TS".
                if (CadesType >= CadesType.CadesXLT1) return _signDate + " " + TS_POSTFIX;

                return _signDate;
            }
            set
            {
                _signDate = value;
                NotifyOfPropertyChange("SignDate");
            }
        }

        public string SignerRole
        {
            get { return _signerRole; }
            set
            {
                _signerRole = value;
                NotifyOfPropertyChange("SignerRole");
            }
        }

        public ImportedSignature(Guid requestId, byte[] signature, string filePath)
        {
            RequestId = requestId;
            Signature = signature;
            FilePath = filePath;
        }

        public Md5 GetSignatureMd5()
        {
            // A hash with both parts zero counts as not yet computed. The first such call hashes
            // Signature through a MemoryStream that is disposed afterwards, and later calls return
            // the cached value.
            if (_md5Hsh.Part1 == 0 && _md5Hsh.Part2 == 0)
            {
                using (var stream = new MemoryStream(Signature))
                {
                    _md5Hsh = stream.ComputeMd5(1024 * 1024);
                }
            }

            return _md5Hsh;
        }

        /// <summary>
        /// Each call builds a new request from the current CadesType and PublicKeyOid, so later
        /// changes to them do not alter a request already returned.
        /// </summary>
        public DSignatureRequest GetDSignatureRequest() => new DSignatureRequest
        {
            Id = RequestId,
            PositionId = -1,
            IsAdditional = true,
            IsAdvancementRequired = false,
            LastSignCadesType = CadesType,
            PublicKeyOid = PublicKeyOid
        };
    }
}
