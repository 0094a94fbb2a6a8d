using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class IdsImportState
    {
        /// <summary>
        /// The search set folders an import creates, by id: their name and parent folder.
        /// </summary>
        public Dictionary<Guid, (string name, Guid parentId)> Folders { get; set; } = new Dictionary<Guid, (string name, Guid parentId)>();
    }
}
