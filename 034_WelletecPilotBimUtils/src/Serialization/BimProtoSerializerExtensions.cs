namespace Welletec.Pilot.BimUtils.Serialization
{
    /// <summary>
    /// Reads a blob written by BimProtoSerializer.Serialize.
    /// </summary>
    public static class BimProtoSerializerExtensions
    {
        public static T Deserialize<T>(this byte[] data)
        {
            return BimProtoSerializer.Deserialize<T>(data);
        }
    }
}
