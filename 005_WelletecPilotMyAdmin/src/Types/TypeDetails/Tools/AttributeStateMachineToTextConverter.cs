/*
 * Multi-value converter that shows the title of the state machine a user-state attribute uses, in
 * a localized format. It expects exactly two bindings, a database context and an MAttribute. It
 * returns null for any other attribute type, for a missing context or configuration, or for a
 * machine id not found in the metadata.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.MyAdmin.Properties;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.MyAdmin.Types.TypeDetails.Tools
{
    public class AttributeStateMachineToTextConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 2)
                return null;

            var context = values[0] as IDatabaseContext;
            var attribute = values[1] as MAttribute;
            if (attribute == null || attribute.Type != MAttrType.UserState)
                return null;

            var configuration = attribute.Configuration;
            if (context == null || configuration == null)
                return null;

            var config = UserStateConfiguration.Parse(configuration);
            // The parsed configuration supplies the state machine id, and the metadata's
            // StateMachines list, when present, is searched for the first entry with that id.
            var sm = context.GetMetadata().StateMachines?.FirstOrDefault(x => x.Id == config.StateMachineId);
            if (sm == null)
                return null;

            return string.Format(Resources.StateMachineFormatString, sm.Title);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
