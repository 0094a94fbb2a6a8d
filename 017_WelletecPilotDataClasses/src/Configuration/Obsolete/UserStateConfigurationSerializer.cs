/*
 * Converts a UserStateConfiguration, which is a list of state GUIDs, to and from an XML string
 * using one XmlSerializer that is built on first use and then reused. Serialize writes into a
 * memory stream and decodes the bytes as UTF-8. Deserialize encodes the text as UTF-8 and reads it
 * back. Null, empty or unreadable input gives a new configuration with an empty list instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses.Configuration.Obsolete
{
    public static class UserStateConfigurationSerializer
    {
        /// <summary>
        /// Lazy defers building the serializer until the first Serialize or Deserialize call, and
        /// every later call shares that one instance.
        /// </summary>
        private static readonly Lazy<XmlSerializer> CachedSerializer =
            new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(UserStateConfiguration), GetKnownTypes()));

        public static string Serialize(UserStateConfiguration input)
        {
            var serializer = CachedSerializer.Value;
            using (var tr = new MemoryStream())
            {
                serializer.Serialize(tr, input);
                return Encoding.UTF8.GetString(tr.ToArray());
            }
        }

        public static UserStateConfiguration Deserialize(string input)
        {
            if (string.IsNullOrEmpty(input))
                return new UserStateConfiguration();

            var serializer = CachedSerializer.Value;
            var byteArray = Encoding.UTF8.GetBytes(input);
            using (var stream = new MemoryStream(byteArray))
            {
                try
                {
                    return (UserStateConfiguration) serializer.Deserialize(stream);
                }
                catch (Exception)
                {
                    // A catch-all fallback: any deserialization error yields the same empty
                    // configuration as missing input, so callers cannot tell the two apart.
                    return new UserStateConfiguration();
                }
            }
        }

        private static Type[] GetKnownTypes()
        {
            return new[] { typeof(UserStateConfiguration) };
        }
    }

    public class UserStateConfiguration
    {
        /// <summary>
        /// Creating the list here means a fresh instance or a fallback instance has an empty
        /// UserStates list, not a null one.
        /// </summary>
        public UserStateConfiguration()
        {
            UserStates = new List<Guid>();
        }

        public List<Guid> UserStates { get; set; }
    }

}
