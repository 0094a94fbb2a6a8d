/*
 * Holds the service-wide threading, collision detection and message queue settings, which can be
 * serialized both as XML through the static serializer and as protobuf through the numbered
 * members.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    [ProtoContract]
    [Serializable]
    public class ServiceSettings
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ServiceSettings));

        /// <summary>
        /// Protobuf data stores these field numbers, so changing or reusing a number makes data
        /// written earlier map onto the wrong member, and the obsolete members keep their numbers.
        /// </summary>
        [ProtoMember(1)]
        public int ThreadsCount { get; set; }
        [ProtoMember(2)]
        public ThreadCountType ThreadCountType { get; set; }

        [ProtoMember(3)]
        public int CollisionDetectorThreadsCount { get; set; }
        [ProtoMember(4)]
        public ThreadCountType CollisionDetectorThreadCountType { get; set; }

        [Obsolete]
        [ProtoMember(5)]
        public bool? KeepSolidsWhenParsingModel { get; set; }
        [Obsolete]
        [ProtoMember(6)]
        public bool CheckSolidsWhenParsingModel { get; set; }

        [ProtoMember(7)]
        [XmlElement("Debug_SaveCollisionDetectorToFiles")]
        public string DebugSaveCollisionDetectorToFiles { get; set; }

        [ProtoMember(8)] public int BimModelCheckerThreadsCount { get; set; }
        [ProtoMember(9)]
        public bool UseCollisionsDetectionAlgorithmWithoutDefaultToleranceDelta { get; set; }
        [ProtoMember(10)] 
        public BimRabbitMqConfig RabbitMqConnectionParams { get; set; } = new BimRabbitMqConfig();
    }
}
