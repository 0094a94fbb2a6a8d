/*
 * Disposable cleaner that can report progress and accepts file ids through AddFile, which returns
 * a bool.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface ILocalCacheCleaner : IProgressSubject, IDisposable
    {
        bool AddFile(Guid fileId);
    }
}
