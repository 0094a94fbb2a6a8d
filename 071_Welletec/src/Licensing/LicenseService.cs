using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;

namespace Licensing
{
    /// <summary>
    /// Holds the installed licences with no locking of its own; concurrent callers go through
    /// LicenseHolderProxy. The list is never empty: without a real licence it holds the free one.
    /// </summary>
    internal class LicenseService
    {
        private readonly LicenseContext _context;
        private readonly List<IPilotLicense> _licenses = new List<IPilotLicense>();

        public LicenseService(LicenseContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Returns the sessions sharing the seat and, when the session was newly added, the data
        /// of the licence that took it.
        /// </summary>
        public async Task<(List<UserSession> consumedSessions, LicenseDataEx licenseData)> ConsumeAsync(UserSession session, List<ReservationRule> rules = null)
        {
            // One corrupted licence blocks consumption from all of them.
            if (_licenses.Any(x => x.IsCheated()))
                throw new LicenseException("License is corrupted");

            // Several licences are allowed only when at least one is a top licence.
            if (_licenses.Count > 1 && !_licenses.Any(x => x.CreateLicenseData().IsTopLicense()))
                throw new LicenseException("Multi-license support is only for PIE, PBIM");

            var exceptions = new List<LicenseException>();
            (List<UserSession> Sessions, LicenseDataEx LicenseData) result;
            // With reservation rules only the licences they name are tried, in rule order;
            // otherwise every licence is tried in list order. The first one that grants wins.
            if (rules != null && rules.Any())
            {
                foreach (var rule in rules)
                {
                    var license = _licenses.FirstOrDefault(x => x.Key == rule.LicenseId);
                    if (license == null)
                        throw new LicenseException("Incorrect reservation setting");

                    result = await ConsumeAsync(session, exceptions, license, () => license.ConsumeReservedLicenseAsync(session, rule));
                    if (result.Sessions != null)
                        return result;
                }
            }
            else
            {
                foreach (var license in _licenses)
                {
                    result = await ConsumeAsync(session, exceptions, license, () => license.ConsumeLicenseAsync(session));
                    if (result.Sessions != null)
                        return result;
                }
            }

            // Every licence refused: the first refusal is reported.
            throw exceptions.FirstOrDefault() ?? new LicenseException("No license granted the session");
        }

        /// <summary>
        /// Only LicenseException counts as a refusal and lets the next licence try; any other
        /// exception propagates.
        /// </summary>
        private static async Task<(List<UserSession>, LicenseDataEx)> ConsumeAsync(UserSession session, List<LicenseException> exceptions,
            IPilotLicense license, Func<Task<(List<UserSession> sessions, bool status)>> consume)
        {
            try
            {
                var (sessions, isNew) = await consume();
                // The session records the licence that served it.
                session.SetLicenseId(license.Key);
                return (sessions, isNew ? license.CreateLicenseData() : null);
            }
            catch (LicenseException e)
            {
                exceptions.Add(e);
                return (null, null);
            }
        }

        /// <summary>
        /// Stops at the first licence that reports the session released; an exception ends the
        /// search with the last answer.
        /// </summary>
        public async Task<bool> ReleaseAsync(Guid sessionId, int licenseType)
        {
            var isReleased = false;
            try
            {
                foreach (var license in _licenses)
                {
                    isReleased = await license.ReleaseLicenseAsync(sessionId, licenseType);
                    if (isReleased)
                        break;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return isReleased;
        }

        public async Task<int> GetCurrentWorkplacesCountAsync(int licenseType)
        {
            var result = 0;
            foreach (var license in _licenses)
                result += await license.GetConsumedCountAsync(licenseType);
            return result;
        }

        /// <summary>
        /// Codes shared by several licences appear once.
        /// </summary>
        public List<int> GetLicenseCodesAsync()
        {
            return _licenses.SelectMany(x => x.GetProductCodes()).Distinct().ToList();
        }

        public List<int> GetLicenseCodesAsync(Guid licenseId)
        {
            var license = _licenses.FirstOrDefault(x => x.Key == licenseId);
            return license == null ? new List<int>() : license.GetProductCodes();
        }

        /// <summary>
        /// With several licences and no top licence among them, every entry is flagged corrupted,
        /// matching the rule ConsumeAsync enforces.
        /// </summary>
        public List<LicenseDataEx> GetLicenseDataEx()
        {
            var result = _licenses.Select(x => x.CreateLicenseData()).ToList();
            if (result.Count > 1 && !result.Any(x => x.IsTopLicense()))
                result.ForEach(x => x.IsCorrupted = true);
            return result;
        }

        public void CheckClientUpdatePermission()
        {
            if (_licenses.Any(x => x.IsCheated()))
                throw new CheatedLicenseException();
        }

        public async Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
        {
            var license = _licenses.FirstOrDefault(x => x.Key == licenseId);
            if (license == null)
                return new List<ConsumedLicense>();

            return await license.GetConsumedLicensesAsync(licenseType);
        }

        public async Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId)
        {
            var license = _licenses.FirstOrDefault(x => x.Key == licenseId);
            if (license == null)
                return 0;

            return await license.GetConsumedCountAsync(licenseType);
        }

        /// <summary>
        /// Duplicate checks run only for licences that are not marked invalid. The free licence is
        /// a placeholder: the first real licence replaces it.
        /// </summary>
        public void AddLicense(LicenseData licenseData, bool isInvalid)
        {
            if (licenseData != null && !isInvalid)
                ValidateLicenseList(licenseData);

            var license = _context.Create(licenseData, isInvalid);

            if (_licenses.Count == 1 && LicenseContext.IsFree(_licenses[0]))
                _licenses.Clear();

            _licenses.Add(license);
        }

        private void ValidateLicenseList(LicenseData licenseData)
        {
            if (_licenses.Any(x => x.Key == licenseData.Id))
                throw new LicenseDataException("Duplicated license id", licenseData);

            // Temporary and trial licences are exempt from the INN check; only another full,
            // permanent, unexpired licence of the same INN conflicts.
            if (licenseData.License?.IsTemporary == true || licenseData.License?.IsTrial == true)
                return;

            var sameInn = _licenses
                .Select(x => x.CreateLicenseData())
                .Where(x => x.LicenseData?.License?.IsTemporary == false && x.LicenseData.License.IsTrial == false)
                .Any(x => !x.IsExpired && x.LicenseData.OrganizationInfo.Inn == licenseData.OrganizationInfo.Inn);
            if (sameInn)
                throw new LicenseDataException("Duplicated license INN", licenseData);
        }

        public void ClearLicenses()
        {
            _licenses.Clear();
            AddFreeLicense();
        }

        public void RemoveLicense(Guid id)
        {
            _licenses.RemoveAll(x => x.Key == id);
            AddFreeLicense();
        }

        private void AddFreeLicense()
        {
            if (_licenses.Count == 0)
                AddLicense(new LicenseData(Guid.Empty, new OrganizationInfo(), null, false, Licenses.PILOT, null), false);
        }
    }
}
