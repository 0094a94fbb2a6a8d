/*
 * Writes into XPS streams. It turns text-label configurations into glyph parts described as
 * string, Uri, Stream and int tuples, adds those parts and an optional barcode to a source stream,
 * adds configured text under an XML attribute name, injects graphic-layer elements, and reads page
 * sizes from a package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IXpsWriter
    {
        /// <summary>
        /// Four overloads: the sizes come as a single page size or a list of sizes, each with or
        /// without attribute values, definitions and a projections repository.
        /// </summary>
        List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, Size pageSize);
        List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, List<Size> pageSizes);
        List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, Size pageSize, Dictionary<string, object> attributesValues, List<INAttribute> attributes, IProjectionsRepository repository);
        List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, List<Size> pageSizes, Dictionary<string, object> attributesValues, List<INAttribute> attributes, IProjectionsRepository repository);
        /// <summary>
        /// barcode defaults to null, so text labels can be added without one.
        /// </summary>
        Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream, int>> textLabels, BarcodeHolder barcode = null);
        Stream AddText(Stream sourceStream, string configuration, string xmlAttributeName);

        /// <summary>
        /// Returns one Size per page read from the package, in the form the list-of-sizes overloads
        /// take.
        /// </summary>
        List<Size> GetPagesSizes(Package package);

        Stream InjectGraphicLayerElements(Stream sourceStream, List<GraphicLayerElement> graphicLayerElements);
    }
}
