namespace Welletec.Pilot.SDK
{
    public interface IPdfStamper
    {
    }
}
