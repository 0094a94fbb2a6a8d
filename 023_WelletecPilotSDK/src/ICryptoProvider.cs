namespace Welletec.Pilot.SDK
{
    public interface ICryptoProvider
    {
    }
}
