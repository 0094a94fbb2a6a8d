using System.Drawing;
using System.Linq;

namespace Welletec.Pilot.Pilot.Reports.Preview
{
    internal static class EmbeddedImageProvider
    {
        public static Image GetImage(string name)
        {
            var assembly = typeof(EmbeddedImageProvider).Assembly;
            // This matches by suffix, so a name shared by several resources returns the first one
            // listed. Having no match throws.
            var resourceName = assembly.GetManifestResourceNames().First(x => x.EndsWith(name));
            // The stream must stay open for the lifetime of the returned image.
            var manifestResourceStream = assembly.GetManifestResourceStream(resourceName);
            return Image.FromStream(manifestResourceStream);
        }
    }
}
