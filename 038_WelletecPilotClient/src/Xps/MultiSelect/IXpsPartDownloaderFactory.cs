using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    /// <summary>
    /// Makes the part downloader of an object for the file saver.
    /// </summary>
    public interface IXpsPartDownloaderFactory
    {
        IXpsPartDownloader Create(INObject actualObject, IFileLoadOperationFactory factory, IProjectionsRepository repository, IGraphicElementContentFactory graphicElementContentFactory, IContextThreadDispatcher dispatcher);
    }
}
