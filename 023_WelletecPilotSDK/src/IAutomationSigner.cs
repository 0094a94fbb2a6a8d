namespace Welletec.Pilot.SDK
{
    public interface IAutomationSigner
    {
    }
}
