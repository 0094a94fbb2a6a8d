/*
 * Asynchronously stores one file through a given IFileStorageProvider.
 */
namespace Welletec.Pilot.DataModifier
{
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IFileStorageHandler
    {
        Task PutFile(INFile file, IFileStorageProvider fileStorageProvider);
    }
}
