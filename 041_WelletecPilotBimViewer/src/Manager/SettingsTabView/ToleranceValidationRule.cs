/*
 * Fixed-range rules for binding: tolerance accepts 0.0001 to 5, angle accepts 0 to 90, both bounds
 * inclusive.
 */
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    internal class ToleranceValidationRule : DoubleValidationRule
    {
        public ToleranceValidationRule() : base(0.0001, 5) {}
    }

    internal class AcuteAngleValidationRule : DoubleValidationRule
    {
        public AcuteAngleValidationRule() : base(0, 90) { }
    }
}
