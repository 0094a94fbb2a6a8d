/*
 * Loads signed XML licence files, checks each against an embedded RSA public key and hands the
 * resulting licence data to a LicenseHolderLogic instance, which keeps the licences and the seats
 * taken from them. Each constructor builds that logic object around a LicenseFactory and then
 * loads its streams synchronously, one by one. A licence whose signature fails is still added, but
 * flagged invalid; a file that cannot be read or parsed is only logged. Seat consumption, release,
 * counts and removal are passed straight to the logic object, and most async members just wrap its
 * synchronous results in completed tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using log4net;

namespace Licensing
{
    internal sealed class LicenseHolder : ILicenseHolder
    {
        /// <summary>
        /// Passed into every LicenseData this holder creates: the placeholder licence here, and the
        /// licences parsed in LoadLicense, where it goes in as the fileName argument.
        /// </summary>
        private readonly string _store;

        private static readonly ILog _log = LogManager.GetLogger(typeof(LicenseHolder));
        private readonly LicenseHolderLogic _helper;

        /// <summary>
        /// Starts with one placeholder licence (empty id, default organisation, not flagged
        /// invalid), and the factory gets the current time and no reserved provider.
        /// </summary>
        internal LicenseHolder(string store = "pilot-license", ILicenseStorage storage = null)
        {
            _store = store;
            var default_license = new LicenseData(Guid.Empty, default(OrganizationInfo), null, false, store, null);
            _helper = new LicenseHolderLogic(new LicenseFactory(DateTime.Now, null, storage));
            ApplyLicense(default_license, false);
        }
        internal LicenseHolder(List<(Stream licenseStream, string fileName)> licenseStreams, IReservedProvider reservedProvider, ILicenseStorage storage = null, string store = "pilot-license")
        {
            _store = store;
            // The executing assembly's last write time, not the clock, is the date given to the
            // factory.
            var currentVersion = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            _helper = new LicenseHolderLogic(new LicenseFactory(currentVersion, reservedProvider, storage));
            AddLicenseStreams(licenseStreams);
        }

        internal LicenseHolder(List<Stream> licenseStreams, LicenseFactory serviceProperties, string store = "pilot-license")
        {
            _store = store;
            _helper = new LicenseHolderLogic(serviceProperties);
            // Streams given without names all get the same resource string as their file name.
            AddLicenseStreams(licenseStreams.Select(x => (x, TextResources.GetString36())).ToList());
        }
      
        internal LicenseHolder(List<(Stream licenseStream, string fileName)> licenseStreams, LicenseFactory serviceProperties, string store = "pilot-license")
        {
            _store = store;
            _helper = new LicenseHolderLogic(serviceProperties);
            AddLicenseStreams(licenseStreams);
        }

        public Task<int> GetCurrentWorkplacesCountAsync(int field)
        {
            return _helper.GetCurrentWorkplacesCountAsync(field);
        }

        public Task<List<int>> GetLicenseCodesAsync()
        {
            return Task.FromResult(_helper.GetLicenseCodes());
        }

        public Task<List<int>> GetLicenseCodesAsync(Guid licenseDataId)
        {
            return Task.FromResult(_helper.GetLicenseCodes(licenseDataId));
        }

        private void AddLicenseStreams(List<(Stream licenseStream, string fileName)> licenseStreams)
        {
            foreach (var (licenseStream, fileName) in licenseStreams)
            {
                // Blocking here does not wait on real work, because AddLicenseAsync always returns
                // an already completed task; licences are added in list order.
                AddLicenseAsync(licenseStream, fileName).GetAwaiter().GetResult();
            }
        }
        
        /// <summary>
        /// Three outcomes: a verified licence is added as valid; a LicenseDataException still
        /// yields parsed data, which is added flagged invalid; any other error is logged and the
        /// file is skipped, so the caller never sees an exception.
        /// </summary>
        public Task AddLicenseAsync(Stream licenseStream, string fileName)
        {
            try
            {
                var licenseData = LoadLicense(licenseStream, _store);
                // The caller's name replaces the name that parsing received, which was _store.
                licenseData.FileName = fileName;
                ApplyLicense(licenseData, false);
            }
            catch (LicenseDataException ex)
            {
                ApplyLicense(ex.LicenseData, true);
            }
            catch (Exception ex)
            {
                _log.Error(TextResources.GetString18(), ex);
            }

            return Task.CompletedTask;
        }

        public Task RemoveLicensesAsync()
        {
            _helper.RemoveLicenses();
            return Task.CompletedTask;
        }

        public Task RemoveLicenseAsync(Guid id)
        {
            _helper.RemoveLicense(id);
            return Task.CompletedTask;
        }

        public async Task<(List<UserSession> consumedSessions, LicenseDataEx licenseData)> ConsumeAsync(UserSession session, List<ReservationRule> rules = null)
        {
            var (sessions, isNew) = await _helper.ConsumeAsync(session, rules);
            // A newly taken seat comes with the data of the licence that took it (the session names it).
            return (sessions, isNew ? _helper.GetLicenseDataEx().FirstOrDefault(x => x.LicenseData?.Id == session.LicenseId) : null);
        }

        public Task CheckClientUpdatePermissionAsync()
        {
            _helper.CheckClientUpdatePermission();
            return Task.CompletedTask;
        }

        public Task<List<LicenseDataEx>> GetLicenseDataExAsync()
        {
            return Task.FromResult(_helper.GetLicenseDataEx());
        }

        /// <summary>
        /// Each licence is written to its own stream, giving one XML byte array per licence; with
        /// no licences the list is empty.
        /// </summary>
        public Task<List<byte[]>> GetLicenseDataAsync()
        {
            var streams = new List<byte[]>();
            foreach (var lic in _helper.GetLicenseDataEx())
            {
                using (var stream = new MemoryStream())
                {
                    lic.ToXml(stream);
                    streams.Add(stream.ToArray());
                }
            }
            return Task.FromResult(streams);
        }

        public Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int field, Guid licenseDataId)
        {
            return _helper.GetConsumedLicensesAsync(field, licenseDataId);
        }

        public Task<int> GetConsumedCountAsync(int field, Guid licenseDataId)
        {
            return _helper.GetConsumedCountAsync(field, licenseDataId);
        }

        public Task<bool> ReleaseAsync(Guid sessionId, int field)
        {
            return _helper.ReleaseAsync(sessionId, field);
        }

        public void ApplyLicense(LicenseData licenseData, bool isInvalid)
        {
            _helper.AddLicense(licenseData, isInvalid);
        }

        private LicenseData LoadLicense(Stream stream, string fileName)
        {
            // The public key comes from a resource XML string, so every licence is checked against
            // the same key.
            var rsa = RSA.Create();
            RsaXmlExtensions.ImportFromXml(rsa, TextResources.GetString21());

            // Whitespace must be kept, or the signed content would no longer match its signature;
            // a null resolver stops the loader from fetching external resources.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xmlDoc.Load(stream);
            
            var signedXml = new System.Security.Cryptography.Xml.SignedXml(xmlDoc);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(TextResources.GetString22());
            // Without a signature element, LicenseException is thrown, so AddLicenseAsync logs the
            // file and does not add it.
            if (nodeList.Count <= 0)
                throw new LicenseException(TextResources.GetString23());
            
            // Load the first <signature> node.
            signedXml.LoadXml((XmlElement) nodeList[0]);

            // XmlDocument.Load has already read the stream to its end, so it is rewound for a
            // second parse; the stream must therefore be seekable.
            stream.Position = 0;
            LicenseData license_data;
            try
            {
                // Any parse error is wrapped as LicenseException, so it ends up logged rather than
                // added.
                license_data = LicenseData.FromXml(stream, fileName);
            }
            catch (Exception ex)
            {
                throw new LicenseException(TextResources.GetString24(), ex);
            }
    
            // This runs before the signature check, so a licence with a bad signature reaches the
            // invalid list already adjusted; that failure then throws LicenseDataException
            // carrying the parsed data.
            ApplyCompatibilityFix(license_data);

            // Check the signature. 
            if (!signedXml.CheckSignature(rsa))
                throw new LicenseDataException(TextResources.GetString25(), license_data);

            return license_data;
        }

        private static void ApplyCompatibilityFix(LicenseData licenseData)
        {
            // A licence with the revoked id gets ValidTo set to DateTime.MinValue, so any date
            // comparison treats it as expired.
            if (licenseData.Id == LicenseConstants.RevokedLicenseId)
            {
                licenseData.License.ValidTo = DateTime.MinValue;
            }
        }
    }
}
