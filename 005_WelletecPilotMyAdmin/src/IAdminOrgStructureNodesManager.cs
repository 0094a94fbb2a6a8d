using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Adds to node selection a hook that keeps the current pointer in step with edited staff-table
    /// nodes.
    /// </summary>
    public interface IAdminOrgStructureNodesManager : IOrgUnitNodeSelectionManager
    {
        /// <summary>
        /// При обновлении узла в таблице персонала вызывать этот метод для обновления текущего указателя.
        /// Если же этот метод не вызывать, то могут возникнуть проблемы с отображением должностей.
        /// </summary>
        /// <param name="node">Данные по узлу</param>
        void OnNodeUpdated(OrgStructureNodeViewModel node);
    }
}
