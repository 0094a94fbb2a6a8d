/*
 * Length, physical path and name of one stored file.
 */
namespace Welletec.Pilot.BimServer.Process
{
    public interface IFileInfo
    {
        long Length { get; }
        string PhysicalPath { get; }
        string Name { get; }
    }
}
