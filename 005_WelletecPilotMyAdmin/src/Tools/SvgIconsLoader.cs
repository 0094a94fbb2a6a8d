/*
 * Reads an SVG icon file into memory and returns its raw bytes only after checking that they
 * convert to a drawing.
 */
using System.IO;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Tools;


namespace Welletec.Pilot.MyAdmin.Tools
{
    class SvgIconsLoader
    {
        public static byte[] LoadFile(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                var buffer = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffer, 0, (int) stream.Length);

                DrawingGroup drawingGroup;
                // The converted DrawingGroup is discarded because the conversion serves only as a
                // check; a failure throws PilotException with the file name in its message.
                if (!SvgConverterHelper.TryConvert(buffer, out drawingGroup))
                {
                    throw new PilotException(string.Format(Resources.CanConvertSvgIcon, filename));
                }

                return buffer;
            }
        }
    }
}
