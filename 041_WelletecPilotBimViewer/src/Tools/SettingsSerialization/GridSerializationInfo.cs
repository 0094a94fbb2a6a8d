/*
 * Exposes a Grid's row and column sizes as one serializable setting: reading captures the current
 * sizes, and assigning applies stored sizes to the same Grid.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public class GridSerializationInfo : LayoutSerializationInfo
    {
        public GridSerializationInfo(string uniqueName, Grid grid) : base(uniqueName, grid)
        {
        }

        [SerializableSetting]
        public GridInfoS GridInfo
        {
            get
            {
                return GridInfoS.FromGrid((Grid)Target);
            }
            set
            {
                GridInfoS.ApplyToGrid((Grid)Target, value);
            }
        }
    }
}
