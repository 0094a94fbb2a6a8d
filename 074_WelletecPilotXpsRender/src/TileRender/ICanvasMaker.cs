/*
 * Updates a canvas for a page at a given scale, offset and scaled size. Start and Stop control its
 * work.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public interface ICanvasMaker
    {
        Task UpdateCanvasAsync(int pageNum, int topOffset, int leftOffset, 
            Size fittableSize, double scale, int pageScaledWidth,
            int pageScaledHeight, bool needDelete);
        void Start();
        void Stop();
    }
}
