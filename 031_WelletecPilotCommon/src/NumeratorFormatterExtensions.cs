/*
 * Lets a formatter built for INObject format a plain key/value dictionary: the pairs are copied
 * into the attributes of a fresh DObject, and that object is formatted.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public static class NumeratorFormatterExtensions
    {
        public static string Format(this Formatter<INObject> formatter, string formatString, Dictionary<string, string> values)
        {
            var obj = new DObject();
            // A null dictionary is allowed and simply leaves the object without attributes.
            if (values != null)
            {
                foreach (var keyValuePair in values)
                {
                    obj.Attributes[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            return formatter.Format(obj, formatString, false, 0);
        }
    }
}
