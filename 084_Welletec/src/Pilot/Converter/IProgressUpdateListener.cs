namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// Told how far an export stage has come: done of total, with the stage's message.
    /// </summary>
    public interface IProgressUpdateListener
    {
        void ProgressUpdated(int total, int done, string message);
    }
}
