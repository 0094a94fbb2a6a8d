/*
 * Lets enum members carry a string through an attribute and reads it back by reflection on the
 * enum field whose name matches the value.
 */
using System;
using System.Reflection;

namespace Welletec.Pilot.ProjectionsRepository.Extensions
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }

    public static class StringValueAttributeExtention
    {
        public static string GetStringValue(this Enum value)
        {
            // The lookup goes through the field named by ToString, so the value must be a single
            // named member; a member without the attribute yields null.
            StringValueAttribute[] attribs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
            if (attribs == null || attribs.Length == 0)
            {
                return null;
            }
            return attribs[0].StringValue;
        }
    }
}
