/*
 * Turns protobuf bytes into a concrete class found by looking up the requested SDK interface in a
 * static map, then casts the result back to that interface.
 */
using System;
using Welletec.Pilot.Transport;
using System.Collections.Generic;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System.IO;
    using DataClasses;
    using PluginObjects.CrossDomainObjects;

    public class MessageSerializer : Welletec.Pilot.SDK.Data.IMessageSerializer
    {
        public static Dictionary<Type, Type> MESSAGE_DATA_TYPES_MATCH = new Dictionary<Type, Type>()
        {
            { typeof(Welletec.Pilot.SDK.Data.ITextMessageData), typeof(PluginTextMessageData)}
        };

        public T Deserialize<T>(byte[] data) {
            using (MemoryStream ms = new MemoryStream(data))
                return (T)ProtoSerializer.Model.Deserialize(ms, null, MESSAGE_DATA_TYPES_MATCH[typeof(T)]);
        }
    }
}
