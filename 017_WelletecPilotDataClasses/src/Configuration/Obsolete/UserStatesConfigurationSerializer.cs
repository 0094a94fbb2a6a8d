/*
 * Converts a UserStatesConfiguration, which is a list of state names as strings, to and from an
 * XML string. It uses one XmlSerializer that is created when the class is initialized and shared
 * by all calls. Serialization goes through a memory stream that is then decoded as UTF-8, and
 * deserialization encodes the input as UTF-8 first. Null, empty or unreadable input gives a new
 * configuration with an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses.Configuration.Obsolete
{
    public static class UserStatesConfigurationSerializer
    {
        /// <summary>
        /// Unlike the Lazy field in the GUID-based serializer, this one is built during type
        /// initialization, so a failure here surfaces as a TypeInitializationException on the first
        /// call to either method.
        /// </summary>
        private static readonly XmlSerializer CachedSerializer = new XmlSerializer(typeof(UserStatesConfiguration), GetKnownTypes());

        public static string Serialize(UserStatesConfiguration input)
        {
            var serializer = CachedSerializer;
            using (var tr = new MemoryStream())
            {
                serializer.Serialize(tr, input);
                return Encoding.UTF8.GetString(tr.ToArray());
            }
        }

        public static UserStatesConfiguration Deserialize(string input)
        {
            if (string.IsNullOrEmpty(input))
                return new UserStatesConfiguration();

            var serializer = CachedSerializer;
            var byteArray = Encoding.UTF8.GetBytes(input);
            using (var stream = new MemoryStream(byteArray))
            {
                try
                {
                    return (UserStatesConfiguration) serializer.Deserialize(stream);
                }
                catch (Exception)
                {
                    return new UserStatesConfiguration();
                }
            }
        }

        private static Type[] GetKnownTypes()
        {
            return new[] { typeof(UserStatesConfiguration) };
        }
    }

    public class UserStatesConfiguration
    {
        public UserStatesConfiguration()
        {
            UserStates = new List<string>();
        }

        public List<string> UserStates { get; set; }
    }
}
