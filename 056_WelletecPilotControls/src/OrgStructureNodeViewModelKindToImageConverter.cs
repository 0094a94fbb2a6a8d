/*
 * Chooses the icon for an org-structure node in a binding: department nodes get DepartmentIcon and
 * every other kind gets PositionIcon, both images being set on the converter.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Controls
{
    public class OrgStructureNodeViewModelKindToImageConverter : BaseValueConverter
    {
        public ImageSource DepartmentIcon { get; set; }

        public ImageSource PositionIcon { get; set; }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a non-null node view model, or the cast or the Kind read fails.
            var node = (OrgStructureNodeViewModelBase)value;
            if (node.Kind != OrgUnitKind.Department)
                return this.PositionIcon;

            return this.DepartmentIcon;
        }
    }
}
