/*
 * Lists a package's fixed-page parts, ordered by URI string through NaturalComparer.
 */
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class PackageExt
    {
        public static List<PackagePart> GetPages(this Package package)
        {
            return package
                .GetParts()
                .Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                .OrderBy(x => x.Uri.ToString(), new NaturalComparer())
                .ToList();
        }
    }
}
