/*
 * Holds one batch-print document: its object, loaded files and per-page paper sizes; PageCount is
 * the paper-size count, or zero when unset.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.BatchPrinting
{
    public class DocumentSource : IDocumentSource
    {
        public IObject Object { get; set; }
        public IList<INFile> Files { get; set; }
        public IList<PaperSizeEx> PaperSizes { get; set; }

        public int PageCount => PaperSizes?.Count??0;
    }
}
