/*
 * Converts a CounterDescriptionList to and from a UTF-8 XML string with one shared XmlSerializer
 * built for the list type plus its element types. Deserialize hands back an empty list instead of
 * throwing when the input is empty or cannot be read.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.Controls.Controls
{
    public static class NumeratorDeclarationListSerializer
    {
        /// <summary>
        /// Created once when the class is first used and shared by both methods, so the serializer
        /// is not rebuilt on every call.
        /// </summary>
        private static readonly XmlSerializer CachedSerializer = new XmlSerializer(typeof (CounterDescriptionList), GetKnownTypes());

        public static string Serialize(CounterDescriptionList input)
        {
            var serializer = CachedSerializer;

            using (var memStm = new MemoryStream())
            {
                serializer.Serialize(memStm, input);
                // The bytes are decoded as UTF-8 to match the UTF-8 encoding applied to the string
                // again in Deserialize.
                return Encoding.UTF8.GetString(memStm.ToArray());
            }
        }

        public static CounterDescriptionList Deserialize(string input)
        {
            // Null or empty input gives a new empty list, the same result as a failed parse.
            if (string.IsNullOrEmpty(input))
            {
                return new CounterDescriptionList();
            }
            var serializer = CachedSerializer;
            using (var memStm = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                try
                {
                    return (CounterDescriptionList)serializer.Deserialize(memStm);
                }
                catch (System.Exception)
                {
                    return new CounterDescriptionList();
                } 

            }
        }

        private static System.Type[] GetKnownTypes()
        {
            return new[] { typeof(CounterDescriptionList), typeof(CounterDescription), typeof(NumeratorDescription) };
        }
    }
}
