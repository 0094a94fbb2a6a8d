/*
 * Defines the author, change date and source object fields shared by the settings classes, and a
 * settings type that keeps its value as a single string with a reusable XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    [Serializable]
    public class BimSettingsBase
    {
        public int AuthorId { get; set; }

        public DateTime ChangedDateUtc { get; set; }

        public Guid SourceObjectId { get; set; }
    }

    [Serializable]
    public class ConverterSettingsValue : BimSettingsBase
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ConverterSettingsValue));

        public string SettingsValue { get; set; }
    }
}
