/*
 * Contract for producing blank pages of the given sizes for a merger FileInfo.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System.Collections.Generic;
    using System.Windows;
    using Welletec.Pilot.XpsRender.Merger;

    public interface IEmptyPageCreator
    {
        void Create(FileInfo fileInfo, List<Size> pageSizes);
    }
}
