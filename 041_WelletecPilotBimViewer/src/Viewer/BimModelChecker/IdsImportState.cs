using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class IdsImportState
    {
        /// <summary>
        /// Tuple items are unnamed: Item1 is the string, Item2 the Guid.
        /// </summary>
        public Dictionary<Guid, (string, Guid)> Folders { get; set; } = new Dictionary<Guid, (string, Guid)>();
    }
}
