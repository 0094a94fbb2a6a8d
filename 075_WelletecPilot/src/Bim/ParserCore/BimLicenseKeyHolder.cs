namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// Ключ и подпись лицензии геометрического ядра C3D, которые BimEngine передаёт ядру.
    /// Выданные продукту ключ и подпись в исходниках отсутствуют, поэтому они пусты и ядро не
    /// включается (проверка лицензии ядра остаётся в силе).
    /// </summary>
    public class BimLicenseKeyHolder
    {
        public string Key { get; } = string.Empty;

        public string Signature { get; } = string.Empty;
    }
}
