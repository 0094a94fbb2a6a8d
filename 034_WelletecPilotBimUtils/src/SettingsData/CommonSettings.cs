/*
 * Settings record holding how source files are processed, plus the shared author, date and source
 * fields, with one XmlSerializer that is built once and reused.
 */
using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    [Serializable]
    public class CommonSettings : BimSettingsBase
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CommonSettings));

        public SourceFilesProcessingType SourceFilesProcessingType { get; set; }
    }
}
