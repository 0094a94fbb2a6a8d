/*
 * Reduces license facts to one LicenseState and keeps it in State until the next Update,
 * SetRejectState, SetDamagedState or Reset call. Both Update overloads follow the same priority.
 * Corrupted gives Cheated, then come damaged and free, and then trial, temporary and production.
 * Each of those three becomes Demo when expired and Full otherwise. The Set methods and Reset
 * overwrite State directly, whatever it held.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    public class LicenseInformationResolver
    {
        public LicenseState State { get; private set; }

        public void Update(bool isCorrupted, bool isFree, bool isTrial, bool isExpired, bool isTemporary, bool isDamaged)
        {
            State = UpdateInternal(isCorrupted, isFree, isTrial, isExpired, isTemporary, isDamaged);
        }

        public void Update(LicenseDataEx dataEx)
        {
            State = UpdateInternal(dataEx);
        }

        /// <summary>
        /// Null input gives Unknown, a missing LicenseData counts as Damaged and a missing License
        /// counts as Free. For example, with IsCorrupted false, a trial license and IsExpired true,
        /// the result is TrialDemo.
        /// </summary>
        private static LicenseState UpdateInternal(LicenseDataEx dataEx)
        {
            if (dataEx == null)
                return LicenseState.Unknown;

            var dataExUnwrapped = dataEx;
            if (dataExUnwrapped.IsCorrupted)
                return LicenseState.Cheated;

            var data = dataExUnwrapped.LicenseData;
            if (data == null)
                return LicenseState.Damaged;

            var license = data.License;
            if (license == null)
                return LicenseState.Free;

            // Trial is checked before temporary, so a license flagged as both is treated as trial.
            if (license.IsTrial)
                return dataExUnwrapped.IsExpired
                    ? LicenseState.TrialDemo
                    : LicenseState.TrialFull;

            if (license.IsTemporary)
                return dataExUnwrapped.IsExpired
                    ? LicenseState.TemporaryDemo
                    : LicenseState.TemporaryFull;

            return dataExUnwrapped.IsExpired
                ? LicenseState.ProductionDemo
                : LicenseState.ProductionFull;
        }

        /// <summary>
        /// Never returns Unknown. For example, with everything false except isTemporary, the result
        /// is TemporaryFull; with isExpired also true, it is TemporaryDemo.
        /// </summary>
        private static LicenseState UpdateInternal(
            bool isCorrupted, bool isFree, bool isTrial, bool isExpired, bool isTemporary, bool isDamaged)
        {
            if (isCorrupted)
                return LicenseState.Cheated;

            if (isDamaged)
                return LicenseState.Damaged;

            if (isFree)
                return LicenseState.Free;

            if (isTrial)
                return isExpired
                    ? LicenseState.TrialDemo
                    : LicenseState.TrialFull;

            if (isTemporary)
                return isExpired
                    ? LicenseState.TemporaryDemo
                    : LicenseState.TemporaryFull;

            return isExpired
                ? LicenseState.ProductionDemo
                : LicenseState.ProductionFull;
        }

        public void SetRejectState()
        {
            State = LicenseState.ServerRejects;
        }

        public void SetDamagedState()
        {
            State = LicenseState.Damaged;
        }

        public void Reset()
        {
            State = LicenseState.Unknown;
        }
    }
}
