/*
 * Decides, for the id of a model part or shortcut, whether it should be loaded.
 */
using System;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public interface IModelPartFilter
    {
        bool ShouldLoad(Guid modelPartOrShortcutId);
    }
}
