/*
 * Editable page entry for merging that adds a copy flag, selected scale, image path, cloning and
 * rotation to merged page info.
 */
using Welletec.Pilot.XpsRender.Bookmarks;

namespace Welletec.Pilot.Client.XpsMerger
{
    public interface IPageInfo : IMergedPageInfo
    {
        bool Copied { get; set; }
        int SelectedScale { get; set; }
        string ImgPath { get; set; }
        IPageInfo Clone();
        void Rotate(int rotation);
    }
}
