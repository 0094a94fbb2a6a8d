using System;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// Ключ и подпись лицензии геометрического ядра C3D, которые BimEngine передаёт ядру.
    /// Выданные продукту ключ и подпись в исходниках не хранятся: берутся из переменных окружения
    /// PILOT_C3D_LICENSE_KEY и PILOT_C3D_LICENSE_SIGNATURE; без них ядро не включается.
    /// </summary>
    public class BimLicenseKeyHolder
    {
        public BimLicenseKeyHolder()
        {
            Key = Environment.GetEnvironmentVariable("PILOT_C3D_LICENSE_KEY") ?? string.Empty;
            Signature = Environment.GetEnvironmentVariable("PILOT_C3D_LICENSE_SIGNATURE") ?? string.Empty;
        }

        public string Key { get; }

        public string Signature { get; }
    }
}
