/*
 * Contract for queuing merger files for preview and withdrawing them, disposable to stop loading.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System;
    using Welletec.Pilot.XpsMerger.ViewModels;
    using Welletec.Pilot.XpsRender.Merger;

    public interface IPreviewLoader : IDisposable
    {
        void Add(FileInfo fileInfo);

        void RemoveFile(FileInfo fileInfo);
    }
}
