namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Class represents configuration of auto filling for <see cref="TaskElementBook"/>
    /// </summary>
    public class AttachmentToTaskAutoFill :
        Welletec.Pilot.DataClasses.Configuration.ElementBook.ElementBookAutoFill
    {
    }
}
