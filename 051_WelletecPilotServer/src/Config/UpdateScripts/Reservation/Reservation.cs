/*
 * Version 7 step that ties existing reservations to the installed license. If the license file is
 * absent it does nothing. Otherwise it reads the license and writes its Id into every reservation
 * in reservationSettings.xml beside the config. It then moves the license file to the per-license
 * name License plus the Id, unless that file already exists, in which case the original file
 * stays.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation
{
    class Reservation: ConfigurationUpdateScript
    {
        public override int Version => 7;

        public override void Update(UpdateParameters updateParams)
        {
            var fileLic = SpecialDirectoryProvider.LicenseFileName;
            if (!File.Exists(fileLic))
                return;

            LicenseData license;
            using (var licenseFile = File.OpenRead(fileLic))
            {
                license = LicenseData.FromXml(licenseFile, "pilot-license");
                var file = Path.Combine(updateParams.Directory, "reservationSettings.xml");
                var db = new ReservationSettingsDb1<DReservation>(file);
                var reservations = db.Read();

                foreach (var reservation in reservations)
                {
                    reservation.LicenseId = license.Id;
                }

                db.Save(reservations);
            }

            // The move comes after the using block has closed the read stream on the license file.
            var file2 = SpecialDirectoryProvider.GetLicensesFileName("License" + license.Id.ToString());
            if(!File.Exists(file2))
                File.Move(fileLic, SpecialDirectoryProvider.GetLicensesFileName("License" + license.Id.ToString()));
        }
    }
}
