/*
 * Exposes a Grid's row and column sizes as a setting stored only locally. Reading GridInfo takes a
 * snapshot through GridInfoS.FromGrid, and assigning it applies a stored GridInfoS through
 * ApplyToGrid. The grid is the base class's Target.
 */
using Welletec.Pilot.Common;
using System.Windows.Controls;
using LayoutSerializationInfo = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.LayoutSerializationInfo;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public class GridSerializationInfo : LayoutSerializationInfo
    {
        public GridSerializationInfo(string uniqueName, Grid grid)
            : base(uniqueName, grid)
        {
        }

        [SerializableSetting(StoreKind.LocalOnly)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid((Grid)Target); }
            set { GridInfoS.ApplyToGrid((Grid)Target, value); }
        }
    }
}
