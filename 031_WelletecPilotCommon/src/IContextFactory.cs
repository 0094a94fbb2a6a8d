using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Turns an object met inside a template (a keyword value) into the source a nested item
    /// format is resolved against.
    /// </summary>
    public interface IContextFactory<out T>
    {
        T GetContext(INObject obj);
    }
}
