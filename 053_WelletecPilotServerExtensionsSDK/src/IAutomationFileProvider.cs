/*
 * Declares lookup of files by Guid: checking existence, either synchronously (marked obsolete) or
 * asynchronously, and opening a readable Stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IAutomationFileProvider
    {
        [Obsolete("Use async method instead")]
        bool Exists(Guid fileId);

        Task<(bool, Guid)> ExistsAsync(Guid fileId);

        Task<Stream> OpenReadAsync(Guid fileId);
    }
}
