/*
 * Receives an auto-imported file path, its source path and the AutoimportSource, and returns a
 * bool.
 */
namespace Welletec.Pilot.SDK
{
    public interface IAutoimportHandler
    {
        bool Handle(string filePath, string sourceFilePath, AutoimportSource autoimportSource);
    }
}
