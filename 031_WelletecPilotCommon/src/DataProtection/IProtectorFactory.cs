namespace Welletec.Pilot.Common.DataProtection
{
    /// <summary>
    /// Picks the protector for the platform the process runs on.
    /// </summary>
    interface IProtectorFactory
    {
        IProtector GetDataProtector();
    }
}
