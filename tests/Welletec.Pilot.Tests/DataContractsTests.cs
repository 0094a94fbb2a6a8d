/*
 * Checks that data contracts survive serialization. An object with attributes, children, access
 * and a file goes through TransportSerializer over a stream. Directory server settings go through
 * the protobuf serializer. Each test writes a populated instance, reads it back and compares
 * fields. The settings test also checks that values never set come back as their defaults.
 */
using System;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class DataContractsTests
    {
        /// <summary>
        /// Writes the value to a memory stream and reads it back from the start. Without the rewind
        /// the read would start at the end of the written data.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            using var stream = new MemoryStream();
            TransportSerializer.Serialize(stream, value);
            stream.Position = 0;
            return TransportSerializer.Deserialize<T>(stream);
        }

        [Fact]
        public void Object_with_attributes_children_files_and_access_survives_the_transport()
        {
            // The object has each member kind that the assertions compare: attributes of three
            // value types, a child, an access record and a file.
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = 12, ParentId = DObject.RootId, CreatorId = 3, Created = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            obj.Attributes["name"] = "Drawing 1";
            obj.Attributes["sheets"] = 4;
            obj.Attributes["approved"] = new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc);
            obj.Children.Add(new DChild { ObjectId = Guid.NewGuid(), TypeId = 13 });
            obj.Access.Add(new AccessRecord(7, 3, Guid.Empty, new Access(AccessLevel.View, DateTime.MaxValue, false)));
            obj.ActualFileSnapshot.AddFile(new DFile { Name = "a.pdf", Body = new DFileBody { Id = Guid.NewGuid(), Size = 10 } }, 3);

            var read = RoundTrip(obj);

            Assert.Equal(obj.Id, read.Id);
            Assert.Equal(obj.TypeId, read.TypeId);
            Assert.Equal(obj.ParentId, read.ParentId);
            Assert.Equal(obj.Created, read.Created);
            // Attributes, children and access are compared as collections, so equality here rests
            // on element equality after the round trip.
            Assert.Equal(obj.Attributes, read.Attributes);
            Assert.Equal(obj.Children, read.Children);
            Assert.Equal(obj.Access, read.Access);
            // Assert.Single also fails if the file list came back empty or with more than one
            // file.
            Assert.Equal("a.pdf", Assert.Single(read.ActualFileSnapshot.Files).Name);
            Assert.Equal(obj.ActualFileSnapshot.Files[0].Body.Id, read.ActualFileSnapshot.Files[0].Body.Id);
        }

        [Fact]
        public void Directory_server_settings_with_their_attribute_names_survive_protobuf()
        {
            var server = new LdapServerPg { Url = "ldap://127.0.0.1", UserId = "reader" };
            server.Parameters.Login = "sAMAccountName";
            server.Parameters.Scope = LdapScope.Base;

            // The settings go to bytes and back in memory, with no stream involved.
            var read = Common.ProtoSerializer.Deserialize<LdapServerPg>(Common.ProtoSerializer.Serialize(server));

            Assert.Equal("ldap://127.0.0.1", read.Url);
            Assert.Equal("sAMAccountName", read.Parameters.Login);
            // FullName was never set, so "cn" is the value read back from the deserialized
            // parameters.
            Assert.Equal("cn", read.Parameters.FullName);
            Assert.Equal(LdapScope.Base, read.Parameters.Scope);
            // MaxSearchResults was never set either, and it reads back as the class's default
            // constant.
            Assert.Equal(Parameters.DEFAULT_MAX_SEARCH_RESULTS, read.Parameters.MaxSearchResults);
        }
    }
}
