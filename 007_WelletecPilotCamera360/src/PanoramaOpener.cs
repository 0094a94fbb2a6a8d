/*
 * Lets the user pick one panorama image from disk in a standard open-file dialog. It returns the
 * full path of that image, or null when the dialog is cancelled or closed.
 */
using Welletec.Pilot.Camera360.Properties;
using Microsoft.Win32;

namespace Welletec.Pilot.Camera360
{
    class PanoramaOpener : IPanoramaOpener
    {
        public string OpenPanorama()
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = Resources.AddPhoto360DialogCaption,
                Filter = @"Images (*.jpg; *.jpeg; *.gif; *.bmp; *.png)|*.jpg; *.jpeg; *.gif; *.bmp; *.png"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }

            return null;
        }
    }
}
