/*
 * Reads a DAdminAction's AdditionalInfo bytes back as a T through ProtoSerializer, using a
 * MemoryStream that is disposed after reading.
 */
using System.IO;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public static class DAdminActionExtension
    {
        public static T GetAdditionalInfo<T>(this DAdminAction message)
        {
            using (var stream = new MemoryStream(message.AdditionalInfo))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }
    }
}
