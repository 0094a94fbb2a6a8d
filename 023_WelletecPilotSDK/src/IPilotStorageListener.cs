namespace Welletec.Pilot.SDK
{
    public interface IPilotStorageListener
    {
    }
}
