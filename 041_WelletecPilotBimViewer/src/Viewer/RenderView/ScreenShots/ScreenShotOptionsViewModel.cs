/*
 * Backs the screenshot dialog. Width and height are held as text for the bound boxes. SaveCommand
 * asks for a .jpg path, parses both sizes, renders an image of that size through the supplied
 * delegate and writes it as a JPEG at quality 95. A cancelled file dialog still closes the view,
 * while unparsable sizes keep it open.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.ScreenShots
{
    internal class ScreenShotOptionsViewModel : PropertyChangedBase
    {
        private readonly System.Func<int, int, Bitmap> _makeScreenShotDelegate;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Kept as strings so the text boxes bind to them directly; they are parsed only on save,
        /// and the dialog starts at 1280 by 1024.
        /// </summary>
        private string _width = "1280";
        private string _height = "1024";

        public ICommand SaveCommand { get; }

        public ScreenShotOptionsViewModel(System.Func<int, int, Bitmap> makeScreenShotDelegate,
            IDialogService dialogService)
        {
            _makeScreenShotDelegate = makeScreenShotDelegate;
            _dialogService = dialogService;
            SaveCommand = new DelegateCommand(Save);
        }

        public string Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                NotifyOfPropertyChange(nameof(Width));
            }
        }

        public string Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                NotifyOfPropertyChange(nameof(Height));
            }
        }

        private void Save()
        {
            if (_dialogService.SaveFileRequest("jpg files (*.jpg)|*.jpg", out string filepath))
            {
                // Empty or oversized text cannot be parsed; the view filters out non-digits but
                // cannot stop an empty box, so it stays open for the size to be corrected.
                if (!int.TryParse(Width, out var intWidth) || !int.TryParse(Height, out var intHeight))
                {
                    return;
                }

                var img = _makeScreenShotDelegate.Invoke(intWidth, intHeight);

                // Looks up the installed JPEG codec by its format GUID. If no codec is found or
                // the delegate returned null, no file is written, but the view still closes.
                var jpgEncoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()
                    .FirstOrDefault(e => e.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

                if (jpgEncoder != null && img != null)
                {
                    // The Quality parameter takes a long from 0 to 100, so 95 sits near the top of
                    // the range.
                    var qualityParameter = new System.Drawing.Imaging.EncoderParameter(
                        System.Drawing.Imaging.Encoder.Quality, 95L);
                    var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                    encoderParameters.Param[0] = qualityParameter;
                    img.Save(filepath, jpgEncoder, encoderParameters);
                }
            }

            CloseView(true);
        }
    }
}
