using System.Windows.Media.Imaging;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class Tile
    {
        /// <summary>
        /// Номер страницы
        /// </summary>
        public int PageNum { get; set; }

        /// <summary>
        /// Смещение сверху
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Смещение слева
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Pixel size of the image, paired with Top and Left to place the tile on the page.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Render scale the image was produced at; a tile from another scale should not be reused.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Элемент содержит изображение
        /// </summary>
        public BitmapSource Image { get; set; }
    }
}
