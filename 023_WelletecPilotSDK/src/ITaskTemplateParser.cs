/*
 * Turns a template string into the top ITaskTemplateItem of a tree.
 */
namespace Welletec.Pilot.SDK
{
    public interface ITaskTemplateParser
    {
        ITaskTemplateItem Parse(string stringTemplateValue);
    }
}
