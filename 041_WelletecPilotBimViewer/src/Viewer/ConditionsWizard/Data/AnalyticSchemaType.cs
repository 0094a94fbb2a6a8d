/*
 * Serializable enum of condition item kinds. The explicit values keep each member's number fixed
 * even if members are reordered.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.Bim.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    [Serializable]
    public enum AnalyticSchemaType
    {
        Journal = 0,
        JournalFolder = 1,
        Schema = 2,
        SchemaFolder = 3
    }
}
