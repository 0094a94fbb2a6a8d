/*
 * Serializes an ordered list of name and URI string pairs with protobuf-net, where each pair is a
 * UrlHandler.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class UrlHandlerConfiguration
    {
        public UrlHandlerConfiguration()
        {
            UrlHandlers = new List<UrlHandler>();
        }

        /// <summary>
        /// Get-only and created in the constructor, so deserialized handlers are appended to that
        /// list, which is never null after construction.
        /// </summary>
        [ProtoMember(1)]
        public List<UrlHandler> UrlHandlers { get; }
    }

    [ProtoContract]
    public class UrlHandler
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Uri { get; set; }
    }
}
