/*
 * Round-trips a value through a DUserAction's AdditionalInfo bytes with ProtoSerializer.
 * SetAdditionalData replaces those bytes with the serialized value, and GetAdditionalInfo
 * deserializes them as T. Reading with the type that was written gives the value back.
 */
using System.IO;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Common
{
    public static class DUserActionExtensions
    {
        public static void SetAdditionalData<T>(this DUserAction action, T additionalInfo)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, additionalInfo);
                stream.Position = 0;
                action.AdditionalInfo = stream.ToArray();
            }
        }

        public static T GetAdditionalInfo<T>(this DUserAction message)
        {
            using (var stream = new MemoryStream(message.AdditionalInfo))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }
    }
}
