/*
 * Converts converter global settings to and from a string using the descriptor's own serializer.
 */
using System.IO;
using System.Text;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils.Tools;

namespace Welletec.Pilot.BimViewer.Controls.Tools.SettingsSerialization
{
    class ConverterSettingsSerializer
    {
        public static string Serialize(ConverterGlobalSettingsDescriptor settings)
        {
            return ConverterGlobalSettingsDescriptor.Serializer.SerializeToString(settings);
        }

        public static ConverterGlobalSettingsDescriptor Deserialize(string source)
        {
            // The source string is encoded as UTF-8 into a memory stream, because the serializer
            // reads from a stream. The stream is disposed once the object has been read.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                return (ConverterGlobalSettingsDescriptor)ConverterGlobalSettingsDescriptor.Serializer.Deserialize(stream);
            }
        }
    }
}
