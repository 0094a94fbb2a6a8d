namespace Welletec.Pilot.Pilot.Reports.Preview
{
    using System.Drawing;
    using System.Linq;
    using System.Reflection;

    internal static class EmbeddedImageProvider
    {
        public static Image GetImage(string name)
        {
            var assembly = typeof(EmbeddedImageProvider).Assembly;
            // Matches the first resource whose name ends with the given name; throws if none, and
            // similar suffixes can pick the wrong one.
            var id = assembly.GetManifestResourceNames().First(x => x.EndsWith(name));
            // The stream must stay open for the lifetime of the returned image.
            var stream = assembly.GetManifestResourceStream(id);
            return Image.FromStream(stream);
        }
    }
}
