/*
 * Keeps the ordered list of licence objects and runs every licence operation over it. Adding
 * validates the data and builds the object through LicenseFactory. Consuming tries licences until
 * one grants sessions, and queries sum, merge or look up licences by id. A lone free licence
 * serves as a placeholder that the next added licence replaces, and removals put it back when the
 * list empties. The list is a plain List with no locking of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Free = Licensing2.SessionLicenseManager;
using LinuxFree = Licensing2.ReservationLicenseManager;

namespace Welletec.Pilot.JsonConverter;

internal class LicenseHolderLogic(LicenseFactory factory)
{
    private readonly LicenseFactory _factory = factory;
    
    /// <summary>
    /// List order decides which licence is tried first when consuming without reservation rules and
    /// which licence a release checks first.
    /// </summary>
    private readonly List<IPilotLicense> _licenses = [];

    public async Task<(List<UserSession>? Sessions, bool IsNew)> ConsumeAsync(UserSession userSession, List<ReservationRule>? reservationRules = null)
    {
        // Any corrupted licence blocks all consumption, not just its own.
        if (_licenses.Any(x => x.IsCorrupted()))
            throw new LicenseException("License is corrupted");

        // With two or more licences, at least one must be a top licence or nothing is consumed.
        if (_licenses.Count > 1)
        {
            bool hasTopLicense = false;
            foreach (IPilotLicense license in _licenses)
            {
                LicenseDataEx licenseDataEx = license.GetLicenseData();
                if (licenseDataEx.IsTopLicense())
                {
                    hasTopLicense = true;
                    break;
                }
            }

            if (!hasTopLicense)
                throw new LicenseException("Multi-license support is only for PIE, PBIM");
        }

        List<LicenseException> exceptions = [];
        (List<UserSession>? Sessions, bool IsNew) result;
        // With reservation rules, each rule's licence is tried in rule order. A rule naming an
        // unknown licence id fails the whole call.
        if (reservationRules != null && reservationRules.Any())
        {
            foreach (var reservationRule in reservationRules)
            {
                var license = _licenses.FirstOrDefault(x => x.Id == reservationRule.LicenseId);
                if (license == null)
                    throw new LicenseException("Incorrect reservation setting");

                // A result counts as granted when it has sessions or is marked new. An empty
                // result moves on to the next rule or licence.
                result = await ConsumeAsync(userSession, exceptions, license, () => license.ConsumeReservedAsync(userSession, reservationRule));
                if (result.Sessions != null || result.IsNew)
                    return result;
            }
        }
        else
        {
            foreach (var license in _licenses)
            {
                result = await ConsumeAsync(userSession, exceptions, license, () => license.ConsumeAsync(userSession));
                if (result.Sessions != null || result.IsNew)
                    return result;
            }
        }

        // Reached only when no licence granted anything, and rethrows the first recorded
        // LicenseException.
        throw exceptions.First();
    }
    
    /// <summary>
    /// Returns true at the first licence that releases the session. Any exception stops the search
    /// and yields false.
    /// </summary>
    public async Task<bool> ReleaseAsync(Guid sessionId, int licenseType)
    {
        bool isReleased = false;
        try
        {
            foreach (var license in _licenses)
            {
                isReleased = await license.ReleaseAsync(sessionId, licenseType);
                if (isReleased)
                {
                    break;
                }
            }
        }
        catch(Exception)
        {
            // ignored	
        }

        return isReleased;
    }

    public async Task<int> GetCurrentWorkplacesCountAsync(int licenseType)
    {
        int result = 0;

        foreach (var license in _licenses)
        {
            result += await license.GetConsumedLicensesCountAsync(licenseType);
        }

        return result;
    }

    public List<int> GetLicenseCodes()
    {
        // Codes shared by several licences appear once.
        return _licenses.SelectMany(x => x.GetLicenseCodes()).Distinct().ToList();
    }
    
    public List<int> GetLicenseCodes(Guid licenseId)
    {
        var license = _licenses.FirstOrDefault(x => x.Id == licenseId);
        if (license == null)
            return [];

        return license.GetLicenseCodes();
    }

    public List<LicenseDataEx> GetLicenseDataEx()
    {
        List<LicenseDataEx> result = [];
        // Starts true for zero or one licence, so the corrupted marking below applies only to two
        // or more licences with no top licence. For example, two non-top licences both come back
        // with IsCorrupted set.
        bool hasTopLicense = _licenses.Count <= 1;
        foreach (var license in _licenses)
        {
            var licenseData = license.GetLicenseData();
            if (!hasTopLicense && licenseData.IsTopLicense())
                hasTopLicense = true;

            result.Add(licenseData);
        }

        if (!hasTopLicense && _licenses.Count > 1)
        {
            result.ForEach(x => x.IsCorrupted = true);
        }

        return result;
    } 

    public void CheckClientUpdatePermission()
    {
        if (_licenses.Any(x => x.IsCorrupted()))
            throw new CheatedLicenseException();
    }

    public async Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
    {
        var license = _licenses.FirstOrDefault(x => x.Id == licenseId);
        if (license == null)
            return new List<ConsumedLicense>();

        return await license.GetConsumedLicensesAsync(licenseType);
    }

    public async Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId)
    {
        var license = _licenses.FirstOrDefault(x => x.Id == licenseId);
        if (license == null)
            return 0;

        return await license.GetConsumedLicensesCountAsync(licenseType);
    }

    /// <summary>
    /// Add license data
    /// </summary>
    /// <param name="licenseData">If null, then create null license</param>
    /// <param name="isCorrupted">Mark license as corrupted</param>
    public void AddLicense(LicenseData? licenseData, bool isCorrupted)
    {
        // Validation is skipped for corrupted data, so a corrupted licence can share an id or INN
        // with one already held.
        if (licenseData != null && !isCorrupted)
            ValidateLicenseList(licenseData);
        
        var license = _factory.Create(licenseData, isCorrupted);
        
        // A single free licence in the list is a placeholder that anything added replaces, even
        // another free licence. For example, [Free] plus a full licence gives [Full].
        if (_licenses.Count == 1 && _licenses.First() is Free or LinuxFree)
        {
            _licenses.Clear();
        }

        _licenses.Add(license);
    }
    
    private void ValidateLicenseList(LicenseData licenseData)
    {
        if (_licenses.Any(x => x.Id == licenseData.Id))
        {
            throw new LicenseDataException("Duplicated license id", licenseData);
        }

        // Temporary and trial licences skip the INN check.
        if (licenseData.License?.IsTemporary == true || licenseData.License?.IsTrial == true)
            return;

        // Only held licences whose body is neither temporary nor trial are compared. Free licences
        // with no body fail the first test, so the second test never reads a null body.
        var licenses = _licenses.Where(x => x.GetLicenseData().LicenseData.License?.IsTemporary == false
                                            && x.GetLicenseData().LicenseData.License.IsTrial == false);
        if (licenses.Any(x => CheckLicenseData(x.GetLicenseData(), licenseData)))
        {
            throw new LicenseDataException("Duplicated license INN", licenseData);
        }
    }

    private static bool CheckLicenseData(LicenseDataEx licenseDataEx, LicenseData licenseData)
    {
        // An expired held licence never blocks a new one with the same INN.
        if (licenseDataEx.IsExpired)
            return false;

        var data = licenseDataEx.LicenseData;
        return data != null && data.OrganizationInfo.Inn == licenseData.OrganizationInfo.Inn;
    }

    /// <summary>
    /// Runs one consume attempt. On success the session is tagged with this licence's id, even when
    /// the result is empty, so a later successful licence overwrites the tag. A LicenseException is
    /// recorded, and the default (null, false) result tells the caller to go on. Other exception
    /// types propagate.
    /// </summary>
    private async Task<(List<UserSession>? Sessions, bool IsNew)> ConsumeAsync(UserSession userSession, List<LicenseException> exceptions, 
        IPilotLicense license, Func<Task<(List<UserSession>? Sessions, bool IsNew)>> consume)
    {
        var resultSessionList = default((List<UserSession>?, bool));
        try
        {
            resultSessionList = await consume();
            userSession.SetLicenseId(license.Id);
        }
        catch (LicenseException e)
        {
            exceptions.Add(e);
        }

        return resultSessionList;
    }

    public void RemoveLicenses()
    {
        _licenses.Clear();
        AddFreeLicense();
    }

    /// <summary>
    /// An unknown id removes nothing, but an empty list is still refilled.
    /// </summary>
    public void RemoveLicense(Guid id)
    {
        _licenses.RemoveAll(x => x.Id == id);
        AddFreeLicense();
    }

    /// <summary>
    /// Refills an empty list with a free licence for the default product, going through AddLicense
    /// and its checks.
    /// </summary>
    private void AddFreeLicense()
    {
        if (_licenses.Count == 0)
            AddLicense(new LicenseData(Guid.Empty, new OrganizationInfo(), null, false, "pilot-license", null), false);
    }
}
