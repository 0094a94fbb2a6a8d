/*
 * Keeps an in-memory set of licenses keyed by license Id, built once from license files or, when
 * none are given, from a single free license. Each file's XML signature is checked and its data is
 * parsed. Duplicate Ids and same-organisation permanent licenses are rejected. Lease, release and
 * query calls are then routed to the matching license objects. The set is seen as corrupted when
 * any entry reports corruption, or when it holds more than one license and none is a top license;
 * acquisition and client update permission refuse in that state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Licensing;
using log4net;

namespace Welletec.Pilot.JsonConverter.gRPC
{
    public sealed class LicenseCatalog : ILicenseCatalog
    {
        /// <summary>
        /// Static logger, used to record license files that fail to load for reasons other than a
        /// LicenseDataException.
        /// </summary>
        private static readonly ILog kr = LogManager.GetLogger(typeof(LicenseCatalog));
        /// <summary>
        /// Factory that turns parsed license data, or the free case, into the license objects
        /// stored in kq.
        /// </summary>
        private readonly IPilotLicense2Factory kp;
        /// <summary>
        /// All loaded licenses keyed by their Id; every lookup, lease, release and aggregate query
        /// in this class reads from it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IPilotLicense2> kq = new ConcurrentDictionary<Guid, IPilotLicense2>();

        public LicenseCatalog(IPilotLicense2Factory factory, IReadOnlyCollection<LicenseFile> licenseFiles)
        {
            kp = factory ?? throw new ArgumentNullException(TextResources.GetString15());
            if (licenseFiles == null) throw new ArgumentNullException(TextResources.GetString16());

            if (licenseFiles.Count == 0)
            {
                // add free license
                IPilotLicense2 freeLicense = kp.CreateFree();
                kq[freeLicense.Id] = freeLicense;
            }
            else
            {
                // A file that fails with a general exception is logged and skipped, so if every
                // file fails that way the catalog stays empty and no free license is added.
                foreach (LicenseFile licenseFile in licenseFiles) AddLicenseFile(licenseFile);
            }
        }

        public async Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(TextResources.GetString28());
            cancellationToken.ThrowIfCancellationRequested();

            // Refuses any lease while the set is corrupted or lacks a top license among several.
            CheckLicenses();

            List<LicenseException> licenseExceptions = new List<LicenseException>();
            // Licenses are tried in dictionary enumeration order and the first one that supports
            // the type and grants a lease wins; a LicenseException moves on to the next license,
            // while any other exception escapes at once.
            foreach (IPilotLicense2 value in kq.Values)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!value.Supports(request.LicenseType)) continue;
                try
                {
                    return await value.AcquireAsync(request, cancellationToken);
                }
                catch (LicenseException ex)
                {
                    licenseExceptions.Add(ex);
                }
            }

            // Only the first collected failure is rethrown; the generic message below covers the
            // case where no license supports the requested type.
            if (licenseExceptions.Count > 0) throw licenseExceptions[0];
            throw new LicenseException(TextResources.GetString30());
        }

        public async Task ReleaseAsync(LicenseLease lease, CancellationToken cancellationToken = default)
        {
            if (lease == null) throw new ArgumentNullException(TextResources.GetString31());
            cancellationToken.ThrowIfCancellationRequested();
            // A lease can only be returned to the license that issued it, looked up by the Id
            // carried in the lease.
            if (!kq.TryGetValue(lease.LicenseId, out IPilotLicense2 value)) throw new LicenseException(string.Format(TextResources.GetString32(), lease.LicenseId));
            await value.ReleaseAsync(lease, cancellationToken);
        }

        public async Task<int> GetCurrentWorkplacesCountAsync(int licenseType)
        {
            int num = 0;
            foreach (IPilotLicense2 value in kq.Values)
            {
                int num2 = num;
                // Sums the consumed count across all licenses, e.g. 3 on one and 2 on another
                // gives 5.
                num = num2 + await value.GetConsumedCountAsync(licenseType);
            }
            return num;
        }

        public Task<IReadOnlyCollection<int>> GetLicenseCodesAsync()
        {
            // Codes are merged and deduplicated, so {1,2} and {2,3} give {1,2,3}.
            IReadOnlyCollection<int> result = kq.Values.SelectMany((IPilotLicense2 x) => x.GetLicenseCodes()).Distinct().ToArray();
            return Task.FromResult(result);
        }

        public Task<IReadOnlyCollection<int>> GetLicenseCodesAsync(Guid licenseId)
        {
            if (!kq.TryGetValue(licenseId, out IPilotLicense2 value)) return Task.FromResult<IReadOnlyCollection<int>>(Array.Empty<int>());
            return Task.FromResult(value.GetLicenseCodes());
        }

        public Task<LicenseDataEx> GetLicenseExternalDataAsync(Guid licenseId, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!kq.TryGetValue(licenseId, out IPilotLicense2 value)) return Task.FromResult<LicenseDataEx>(null);
            return Task.FromResult(value.GetLicenseData());
        }

        public Task<IReadOnlyCollection<LicenseDataEx>> GetLicenseExternalDataAsync()
        {
            List<LicenseDataEx> list = new List<LicenseDataEx>();
            // A set of zero or one license never needs a top license, so the flag starts true in
            // that case.
            bool flag = kq.Count <= 1;
            foreach (KeyValuePair<Guid, IPilotLicense2> kvp in kq)
            {
                LicenseDataEx licenseData = kvp.Value.GetLicenseData();
                if (!flag && licenseData.IsTopLicense()) flag = true;
                list.Add(licenseData);
            }
            // With two or more licenses and none of them top, every returned entry is marked
            // corrupted; this changes the LicenseDataEx objects returned by GetLicenseData.
            if (!flag && kq.Count > 1)
            {
                list.ForEach(delegate (LicenseDataEx l)
                {
                    l.IsCorrupted = true;
                });
            }
            return Task.FromResult((IReadOnlyCollection<LicenseDataEx>)list);
        }

        public async Task<IReadOnlyCollection<byte[]>> GetLicenseDataAsync()
        {
            List<byte[]> list = new List<byte[]>();
            // Goes through GetLicenseExternalDataAsync, so any corruption marking is included in
            // the serialized bytes, one XML blob per license.
            foreach (LicenseDataEx item in await GetLicenseExternalDataAsync())
            {
                using MemoryStream s = new MemoryStream();
                item.ToXml(s);
                list.Add(s.ToArray());
            }
            return list;
        }

        public Task CheckClientUpdatePermissionAsync()
        {
            if (!kq.Values.Any((IPilotLicense2 x) => x.IsCorrupted())) return Task.CompletedTask;
            // The method is not async, so the exception is thrown to the caller directly rather
            // than through a faulted task.
            throw new CheatedLicenseException();
        }

        public async Task<IReadOnlyCollection<LeaseRecord>> GetConsumedAsync(int licenseType, Guid licenseId)
        {
            if (!kq.TryGetValue(licenseId, out IPilotLicense2 value)) return Array.Empty<LeaseRecord>();
            return await value.GetConsumedAsync(licenseType);
        }

        public async Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId)
        {
            if (!kq.TryGetValue(licenseId, out IPilotLicense2 value)) return 0;
            return await value.GetConsumedCountAsync(licenseType);
        }

        private void AddLicenseFile(LicenseFile licenseFile)
        {
            try
            {
                LicenseData licenseData;
                using (MemoryStream stream = new MemoryStream(licenseFile.Data))
                {
                    // A bad signature surfaces as LicenseDataException carrying the parsed data,
                    // which the catch below still adds as wrong-format.
                    licenseData = LoadLicenseDestructive(stream, TextResources.GetString3());
                }
                if (licenseData == null) throw new ArgumentNullException(TextResources.GetString17());
                licenseData.FileName = licenseFile.Name;
                AddLicenseData(licenseData, wrongFormat: false);
            }
            catch (LicenseDataException ex)
            {
                // An exception raised inside this catch block is not handled by the following
                // catch clause and leaves the constructor.
                AddLicenseData(ex.LicenseData, wrongFormat: true);
            }
            catch (Exception exception)
            {
                kr.Error(TextResources.GetString18(), exception);
            }
        }

        private void AddLicenseData(LicenseData dataToAdd, bool wrongFormat)
        {
            // Runs the duplicate and same-organisation checks before the factory builds the
            // license object.
            CheckLicenses(dataToAdd);
            IPilotLicense2 license = kp.Create(dataToAdd, wrongFormat);
            AddLicense(license);
        }

        private void CheckLicenses()
        {
            if (kq.Values.Any((IPilotLicense2 x) => x.IsCorrupted())) throw new LicenseException(TextResources.GetString19());
            if (kq.Count > 1 && !kq.Values.Any((IPilotLicense2 x) => x.GetLicenseData().IsTopLicense())) throw new LicenseException(TextResources.GetString20());
        }

        private void AddLicense(IPilotLicense2 license)
        {
            // An entry with an empty Id is only kept when the catalog is still empty.
            if (license.Id == Guid.Empty && !kq.IsEmpty) return;
            // A lone entry keyed by Guid.Empty is dropped, so the first license with a real Id
            // replaces it.
            if (kq.Count == 1 && kq.ContainsKey(Guid.Empty)) kq.Clear();
            kq[license.Id] = license;
        }

        private void CheckLicenses(LicenseData dataToAdd)
        {
            // Adding the same Id twice is rejected even for temporary or trial licenses.
            if (kq.ContainsKey(dataToAdd.Id)) throw new LicenseDataException(TextResources.GetString1(), dataToAdd);

            // bypass temporary or trial licenses
            if (dataToAdd.License?.IsTemporary == true || dataToAdd.License?.IsTrial == true) return;

            // Only existing permanent licenses count; an entry with a null License compares null
            // to false and is left out.
            IEnumerable<LicenseDataEx> source = (from x in kq.Values
                                                 select x.GetLicenseData() into x
                                                 where x.LicenseData.License?.IsTemporary == false && x.LicenseData.License?.IsTrial == false
                                                 select x);
            if (source.Any((LicenseDataEx x) => IsSameOrgLicense(x, dataToAdd))) throw new LicenseDataException(TextResources.GetString2(), dataToAdd);
        }

        private static bool IsSameOrgLicense(LicenseDataEx existing, LicenseData candidate)
        {
            // An expired existing license never blocks a new one from the same organisation.
            if (existing.IsExpired) return false;
            return existing.LicenseData != null && existing.LicenseData.OrganizationInfo.Inn == candidate.OrganizationInfo.Inn;
        }

        private static LicenseData LoadLicenseDestructive(Stream licenseFileStream, string publicKeyXml)
        {
            RSA publicKey = RSA.Create();
            // The RSA key used for the signature check comes from a resource string, separate from
            // the publicKeyXml parameter passed to LicenseData.FromXml.
            RsaXmlExtensions.ImportFromXml(publicKey, TextResources.GetString21());
            // PreserveWhitespace keeps the document exactly as signed; without it the signed
            // digest would not match the loaded XML.
            XmlDocument xmlDocument = new XmlDocument
            {
                PreserveWhitespace = true
            };
            xmlDocument.Load(licenseFileStream);
            SignedXml signedXml = new SignedXml(xmlDocument);
            XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(TextResources.GetString22());
            if (xmlNodeList.Count == 0) throw new LicenseException(TextResources.GetString23());
            // Only the first matching signature element is used.
            signedXml.LoadXml((XmlElement)xmlNodeList[0]);
            // XmlDocument.Load read the stream to its end, so it is rewound before the second
            // parse.
            licenseFileStream.Position = 0L;

            LicenseData licenseData;
            try
            {
                licenseData = LicenseData.FromXml(licenseFileStream, publicKeyXml);
            }
            catch (Exception innerException)
            {
                throw new LicenseException(TextResources.GetString24(), innerException);
            }
            FixLicense(licenseData);
            // Signature is verified after parsing, so a tampered file still yields data for the
            // wrong-format path.
            if (signedXml.CheckSignature(publicKey)) return licenseData;
            throw new LicenseDataException(TextResources.GetString25(), licenseData);
        }

        private static void FixLicense(LicenseData licenseData)
        {
            if (licenseData.Id == LicenseConstants.RevokedLicenseId)
            {
                // A license with the revoked Id gets the earliest possible ValidTo, so any
                // comparison against that date treats it as already past.
                licenseData.License.ValidTo = DateTime.MinValue;
            }
        }
    }
}
