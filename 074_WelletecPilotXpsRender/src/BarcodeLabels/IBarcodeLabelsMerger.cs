/*
 * Takes a source stream, label and barcode configuration strings, attribute values and
 * definitions, and a projections repository, and returns a merged Stream.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelsMerger
    {
        Stream Merge(Stream source, string textLabelConfiguration, string barcodeConfiguration, Dictionary<string, object> values, List<INAttribute> attributes, IProjectionsRepository repository);
    }
}
