using System;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class PackagePageExtensions
    {
        /// <summary>
        /// The fixed page that the first fixed document's page content number pageIndex (from 0)
        /// names as its Source; null when the package has no such page.
        /// </summary>
        public static PackagePart GetSourcePagePart(this Package package, int pageIndex)
        {
            var sequencePart = GetRelatedParts(package, null, new XpsConstants().TypeFixedPresentation)
                .Concat(GetRelatedParts(package, null, new OxpsContants().TypeFixedPresentation))
                .FirstOrDefault();
            if (sequencePart == null)
                return null;

            var documentPart = GetSources(package, sequencePart, "DocumentReference").FirstOrDefault();
            if (documentPart == null)
                return null;

            return GetSources(package, documentPart, "PageContent").ElementAtOrDefault(pageIndex);
        }

        private static PackagePart[] GetRelatedParts(Package package, PackagePart source, string relationshipType)
        {
            var relationships = source == null ? package.GetRelationshipsByType(relationshipType) : source.GetRelationshipsByType(relationshipType);
            return relationships
                .Select(r => PackUriHelper.ResolvePartUri(source?.Uri ?? new Uri("/", UriKind.Relative), r.TargetUri))
                .Where(package.PartExists)
                .Select(package.GetPart)
                .ToArray();
        }

        /// <summary>
        /// The parts that the part's elements of the given name point to by their Source, in
        /// document order; null for a source that names no part.
        /// </summary>
        private static PackagePart[] GetSources(Package package, PackagePart part, string elementName)
        {
            XElement root;
            using (var stream = part.GetStream())
            {
                root = XElement.Load(stream);
            }

            return root.Descendants()
                .Where(e => e.Name.LocalName == elementName)
                .Select(e => (string)e.Attribute("Source"))
                .Where(s => !string.IsNullOrEmpty(s))
                .Select(s => PackUriHelper.ResolvePartUri(part.Uri, new Uri(s, UriKind.Relative)))
                .Select(uri => package.PartExists(uri) ? package.GetPart(uri) : null)
                .ToArray();
        }
    }
}
