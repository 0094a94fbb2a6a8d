/*
 * Classifies a license snapshot into one of nine boolean flags and maps those flags to a
 * LicenseState value. Update clears every flag and then runs a chain of checks: missing data,
 * cheated, missing license data, missing license, then trial or not and valid or not. It sets one
 * flag and returns at the first match. SetExceptionState also clears the flags before raising the
 * exception flag, and LicenseState reads the flags in a fixed priority order.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// Combines license information data
    /// </summary>
    public struct LicenseInformationPresenter
    {
        // fields

        public bool IsFull;
        public bool IsFullEnd;
        public bool IsTrial;
        public bool IsTrialEnd;
        public bool IsFree;
        public bool IsCheated;
        public bool IsError;
        public bool IsException;
        public bool IsUnknown;

        public void Update(LicenseDataEx? dataEx)
        {
            // Clearing first stops flags from an earlier call from surviving, so only the flag
            // chosen here is set afterwards.
            ClearBoolFlags();
            if (dataEx == null)
            {
                IsUnknown = true;
                return;
            }
            LicenseDataEx dataEx_ = dataEx.Value;
            if (dataEx_.IsCheated)
            {
                IsCheated = true;
                return;
            }
            PilotLicenseData? licData = dataEx_.LicenseData;
            if (licData == null)
            {
                IsError = true;
                return;
            }
            PilotLicense lic = licData.Value.License;
            // When license data is present but its License is null, the state counts as free, not
            // as an error.
            if (lic == null)
            {
                IsFree = true;
                return;
            }
            // For example, a non-trial license whose IsValid is false ends with IsFullEnd set,
            // which LicenseState reports as FullExpired.
            if (!lic.IsTrial)
            {
                if (dataEx_.IsValid)
                    IsFull = true;
                else
                    IsFullEnd = true;
                return;
            }
            if (dataEx_.IsValid)
                IsTrial = true;
            else
                IsTrialEnd = true;
        }

        public LicenseState LicenseState
        {
            get
            {
                if (IsFull)
                    return LicenseState.Full;
                if (IsFullEnd)
                    return LicenseState.FullExpired;
                if (IsTrial)
                    return LicenseState.Trial;
                if (IsTrialEnd)
                    return LicenseState.TrialExpired;
                if (IsFree)
                    return LicenseState.Free;
                if (IsCheated)
                    return LicenseState.Cheated;
                if (IsError)
                    return LicenseState.Damaged;
                if (IsUnknown)
                    return LicenseState.Unknown;
                if (IsException)
                    return LicenseState.WasException;
                // This is reached when no flag is set, as in a default-initialized struct before
                // any call to Update or SetExceptionState.
                return LicenseState.Damaged;
            }
        }

        public void SetExceptionState()
        {
            ClearBoolFlags();
            IsException = true;
        }

        private void ClearBoolFlags()
        {
            IsFull = IsFullEnd = IsTrial = IsTrialEnd = IsFree = IsCheated = IsError = IsException = IsUnknown = false;
        }
    }
}
