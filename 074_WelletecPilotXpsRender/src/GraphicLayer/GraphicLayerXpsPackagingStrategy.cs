/*
 * Finds or creates a graphic layer content stream inside an XPS package. It builds the part name,
 * relationship type and content type from the content id and from whether the content is a bitmap
 * or XAML. The names from the latest recognised request stay in fields, so
 * DeleteRecentPartAndRelationships can later remove that part and its relationship. Calls must
 * therefore be ordered: the delete acts on whichever request came last.
 */
using System;
using System.IO;
using System.IO.Packaging;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class GraphicLayerXpsPackagingStrategy
    {
        private readonly Package _package;

        private string _relsType;
        private string _dataFile;
        private string _contentType;

        public GraphicLayerXpsPackagingStrategy(Package package)
        {
            _package = package;
        }

        public Stream GetPackageStream(string type, Guid contentId, bool isCreateMode)
        {
            switch (type)
            {
                case "bitmap":
                    _relsType = string.Format("urn:uuid:{0}", contentId);
                    // For example, content id G gives the part /GraphicLayer/G.image with
                    // relationship type urn:uuid:G.
                    _dataFile = string.Format("{0}{1}.image", "/GraphicLayer/", contentId);
                    _contentType = string.Format("application/x-welletec.{0}+image", contentId);

                    return XpsTools.GetStreamInPackage(_package, _relsType, _dataFile, _contentType, isCreateMode);

                case "xaml":
                    _relsType = string.Format("urn:uuid:{0}", contentId);
                    _dataFile = string.Format("{0}{1}.xaml", "/GraphicLayer/", contentId);
                    _contentType = string.Format("application/x-welletec.{0}+xaml", contentId);

                    return XpsTools.GetStreamInPackage(_package, _relsType, _dataFile, _contentType, isCreateMode);
            }
            // An unknown type returns null and leaves the stored names from the previous request
            // unchanged.
            return null;
        }

        public void DeleteRecentPartAndRelationships()
        {
            XpsTools.DeletePartAndRelationship(_package, _dataFile, _relsType);
        }
    }
}
