/*
 * Exposes a DataGrid's column layout as a setting stored only locally. Reading GridLayout takes a
 * snapshot of the grid through GridInfoS's DataGrid counterpart, GridLayoutInfoS.FromDataGrid, and
 * assigning it pushes a stored layout back through ApplyToDataGrid. Both accessors reach the grid
 * through the base class's _elementRef.Target and throw InvalidOperationException when that target
 * is null.
 */
using Welletec.Pilot.Common;
using System;
using System.Windows.Controls;
using LayoutSerializationInfo = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.LayoutSerializationInfo;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public class DataGridLayoutSerializationInfo : LayoutSerializationInfo
    {
        public DataGridLayoutSerializationInfo(string uniqueName, DataGrid dataGrid) : base(uniqueName, dataGrid)
        {
            
        }
        [SerializableSetting(StoreKind.LocalOnly)]
        public GridLayoutInfoS GridLayout
        {
            get
            {                
                // A null Target casts to null without error, so the check that follows is what
                // stops FromDataGrid from receiving a null grid.
                var dataGrid = (DataGrid)_elementRef.Target;
                if (dataGrid == null)
                    throw new InvalidOperationException();
                return GridLayoutInfoS.FromDataGrid(dataGrid);
            }
            set
            {                
                var dataGrid = (DataGrid)_elementRef.Target;
                if (dataGrid == null)
                    throw new InvalidOperationException();
                GridLayoutInfoS.ApplyToDataGrid(dataGrid,value);
            }
        }
    }
}
