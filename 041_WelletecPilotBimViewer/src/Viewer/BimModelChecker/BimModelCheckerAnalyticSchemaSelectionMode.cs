/*
 * Selection mode for analytic schema items, with an explicit None of -1.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public enum BimModelCheckerAnalyticSchemaSelectionMode
    {
        /// <summary>
        /// Because None is -1, the default value of this enum is Schema (0), so an unassigned field
        /// reads as Schema, not None.
        /// </summary>
        None = -1,
        Schema,
        SchemaFolder,
    }
}
