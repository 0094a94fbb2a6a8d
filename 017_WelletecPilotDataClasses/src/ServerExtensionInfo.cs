/*
 * Protobuf description of a server extension: name, version string, modification time and file
 * path.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class ServerExtensionInfo
    {
        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public string Version { get; set; }
        [ProtoMember(3)] public DateTime DateModified { get; set; }
        [ProtoMember(4)] public string FilePath { get; set; }

        /// <summary>
        /// The parameterless constructor lets protobuf-net create the object before filling its
        /// members.
        /// </summary>
        public ServerExtensionInfo() { }

        /// <summary>
        /// Sets the four members in parameter order.
        /// </summary>
        public ServerExtensionInfo(string name, string version, DateTime dateModified, string filePath)
        {
            Name = name;
            Version = version;
            DateModified = dateModified;
            FilePath = filePath;
        }
    }
}
