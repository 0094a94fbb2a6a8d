/*
 * Extension methods that turn a report parameter component into live report data. The component's
 * public Value property is read by reflection and checked against the expected Pilot interface.
 * Its Id is then resolved through the given report context.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public static class ReportContextExtensions
    {
        /// <summary>
        /// Returns null when the parameter's value is null and throws InvalidCastException when the
        /// value is not an IObject. Otherwise it looks the object up by its Guid id, which can
        /// still give null when the object cannot be loaded.
        /// </summary>
        public static RObject AsObject(this IReportContext reportContext, Component parameter)
        {
            var value = GetParameterValue(parameter);
            if (value == null)
                return null;

            var objValue = value as Welletec.Pilot.ProjectionsRepository.IObject;
            if (objValue == null)
                throw new InvalidCastException("Unable to cast parameter to RObject");

            return reportContext.GetObject(objValue.Id);
        }

        /// <summary>
        /// Follows the same null and cast rules as AsObject, but expects an INOrganisationUnit and
        /// resolves it by its integer id.
        /// </summary>
        public static ROrganisationUnit AsOrganisationUnit(this IReportContext reportContext, Component parameter)
        {
            var value = GetParameterValue(parameter);
            if (value == null)
                return null;

            var orgValue = value as INOrganisationUnit;
            if (orgValue == null)
                throw new InvalidCastException("Unable to cast parameter to ROrganisationUnit");

            return reportContext.GetOrganisationUnit(orgValue.Id);
        }

        private static object GetParameterValue(Component parameter)
        {
            // Any component type is accepted if it exposes a public instance property named Value;
            // a type without one throws InvalidOperationException.
            var prop = parameter.GetType().GetProperty("Value");
            if (prop == null)
            {
                throw new InvalidOperationException("No Value property");
            }

            return prop.GetValue(parameter, null);
        }
    }
}
