using System.Formats.Nrbf;
using System.IO;
using System.Text;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// The stored form of a DigitalSignature ("PilotDigitalSignature" files): the .NET binary
    /// serializer's record of the class with its one field, _rawBytes. .NET 10 has no such
    /// serializer, so the record is written here by hand and read with the safe NRBF reader; as
    /// the server's update scripts do, any class name is read as a DigitalSignature.
    /// </summary>
    public static class DigitalSignatureSerializer
    {
        private const string RawBytesMember = "_rawBytes";

        public static Stream Serialize(DigitalSignature ds)
        {
            var data = ds.Data;
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // SerializationHeader: root object 1, header -1, version 1.0.
                writer.Write((byte)0);
                writer.Write(1);
                writer.Write(-1);
                writer.Write(1);
                writer.Write(0);

                // BinaryLibrary 2: the assembly of the class.
                writer.Write((byte)12);
                writer.Write(2);
                writer.Write(typeof(DigitalSignature).Assembly.FullName);

                // ClassWithMembersAndTypes 1: one member, a primitive array of bytes.
                writer.Write((byte)5);
                writer.Write(1);
                writer.Write(typeof(DigitalSignature).FullName);
                writer.Write(1);
                writer.Write(RawBytesMember);
                writer.Write((byte)7);
                writer.Write((byte)2);
                writer.Write(2);

                // MemberReference to the array 3, then ArraySinglePrimitive 3 of bytes.
                writer.Write((byte)9);
                writer.Write(3);
                writer.Write((byte)15);
                writer.Write(3);
                writer.Write(data.Length);
                writer.Write((byte)2);
                writer.Write(data);

                // MessageEnd.
                writer.Write((byte)11);
            }

            stream.Position = 0;
            return stream;
        }

        public static DigitalSignature Deserialize(Stream stream)
        {
            stream.Position = 0;
            var record = NrbfDecoder.DecodeClassRecord(stream, leaveOpen: true);
            var rawBytes = (SZArrayRecord<byte>)record.GetArrayRecord(RawBytesMember);
            return new DigitalSignature(rawBytes.GetArray());
        }
    }
}
