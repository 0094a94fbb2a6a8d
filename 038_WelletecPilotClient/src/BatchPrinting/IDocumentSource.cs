/*
 * Describes a print source as a settable object, its file list and its paper sizes, plus a
 * read-only page count.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.BatchPrinting
{
    public interface IDocumentSource
    {
        IObject Object { get; set; }
        IList<INFile> Files { get; set; }
        IList<PaperSizeEx> PaperSizes { get; set;}

        int PageCount { get; }
    }
}
