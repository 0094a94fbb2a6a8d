/*
 * Converts a CounterDescriptionList to and from an XML string through one shared XmlSerializer
 * that also knows the counter and numerator types. Deserialize does not throw on bad input: null,
 * empty or unparsable text yields a new empty list.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.Controls.Controls
{
    public static class CounterDescriptionListSerializer
    {
        /// <summary>
        /// Built once when the class is first used, then reused by both methods.
        /// </summary>
        private static readonly XmlSerializer CachedSerializer = new XmlSerializer(typeof(CounterDescriptionList), GetKnownTypes());

        public static string Serialize(CounterDescriptionList input)
        {
            var ser = CachedSerializer;
            using (var output = new MemoryStream())
            {
                ser.Serialize(output, input);
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        public static CounterDescriptionList Deserialize(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new CounterDescriptionList();
            }

            var ser = CachedSerializer;
            var bytes = Encoding.UTF8.GetBytes(input);
            using (var ms = new MemoryStream(bytes))
            {
                try
                {
                    return (CounterDescriptionList)ser.Deserialize(ms);
                }
                catch (Exception)
                {
                    // Any parse or cast failure is swallowed, so the caller gets an empty list
                    // rather than an exception.
                    return new CounterDescriptionList();
                }
            }
        }

        private static Type[] GetKnownTypes()
        {
            return new[] { typeof(CounterDescriptionList), typeof(CounterDescription), typeof(NumeratorDescription) };
        }
    }
}
