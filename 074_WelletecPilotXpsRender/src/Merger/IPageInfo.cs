/*
 * Adds editable view state to a merged page: a copy flag, the selected scale, an image path,
 * cloning and rotation.
 */
namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IPageInfo: IMergedPageInfo
    {
        bool Copied { get; set; }
        int SelectedScale { get; set; }
        string ImgPath { get; set; }
        IPageInfo Clone();
        void Rotate(int rotation);
    }
}
