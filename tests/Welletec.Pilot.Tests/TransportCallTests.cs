/*
 * Exercises the RPC layer on a small probe interface. A call proxy turns a method call into bytes,
 * and either CallUtility.Call or an unmarshaller built by MarshallingFactory with input limits
 * replays those bytes on an implementation that records its arguments. The tests check that
 * arguments, nulls included, arrive intact; that an oversized parameter is refused before the
 * method runs; that a call encoded against the older interface reaches a newer one whose added
 * optional parameter keeps its default; and that exception types survive serialization only when
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public interface ITransportProbe
    {
        void Save(DObject obj, string comment, List<int> positions);
    }

    public class TransportCallTests
    {
        private class Probe : ITransportProbe
        {
            /// <summary>
            /// Each call records its arguments as an array, in order, so tests can inspect what
            /// came through.
            /// </summary>
            public readonly List<object[]> Calls = new List<object[]>();
            public void Save(DObject obj, string comment, List<int> positions) => Calls.Add(new object[] { obj, comment, positions });
        }

        // A newer server's form of the interface: it adds a trailing optional parameter that an
        // older client does not send.
        private static class Newer
        {
            public interface ITransportProbe
            {
                void Save(DObject obj, string comment, List<int> positions, bool notify = true);
            }

            public class Probe : ITransportProbe
            {
                public readonly List<object[]> Calls = new List<object[]>();
                public void Save(DObject obj, string comment, List<int> positions, bool notify = true) => Calls.Add(new object[] { obj, comment, positions, notify });
            }
        }

        // The server's connection plays this part: it names the object that serves an interface.
        private class Host : IImplementationFactory
        {
            private readonly object _impl;
            public Host(object impl) => _impl = impl;
            /// <summary>
            /// Every interface name asked for resolves to the same object, wrapped together with
            /// that name.
            /// </summary>
            public IImplementation GetImplementation(string interfaceName) => new Implementation(_impl, interfaceName);
        }

        /// <summary>
        /// The proxy passes the encoded call to its callback instead of sending it; the bytes are
        /// captured and returned, or null if the action made no call.
        /// </summary>
        private static byte[] Marshal(Action<ITransportProbe> call)
        {
            byte[] sent = null;
            call(CallUtility.CreateCallProxy<ITransportProbe>(bytes => sent = bytes));
            return sent;
        }

        [Fact]
        public void A_call_reaches_the_implementation_with_its_arguments_and_nulls()
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = 12 };
            obj.Attributes["name"] = "Drawing";
            var probe = new Probe();

            // CallUtility.Call replays the bytes directly on the probe, with no factory or input
            // limits involved.
            CallUtility.Call(probe, Marshal(p => p.Save(obj, null, new List<int> { 3, 4 })));

            var args = Assert.Single(probe.Calls);
            Assert.Equal(obj.Id, ((DObject)args[0]).Id);
            Assert.Equal("Drawing", ((DObject)args[0]).Attributes["name"].StrValue);
            Assert.Null(args[1]);
            Assert.Equal(new List<int> { 3, 4 }, args[2]);
        }

        [Fact]
        public async Task An_argument_over_the_input_limit_is_refused_before_the_method_runs()
        {
            var obj = new DObject { Id = Guid.NewGuid() };
            // One 1000-character attribute puts the serialized object far past the 256-byte
            // per-parameter limit.
            obj.Attributes["text"] = new string('x', 1000);
            var probe = new Probe();
            var unmarshaller = new MarshallingFactory(new RpcInputLimits(maxParameterBytes: 256)).GetUnmarshaller(new Host(probe));

            await Assert.ThrowsAsync<InputLimitExceededException>(() =>
                unmarshaller.CallAsync(new ByteCallData(Marshal(p => p.Save(obj, "c", null))), m => Task.CompletedTask));

            // No recorded calls proves the limit is checked before dispatch, not after.
            Assert.Empty(probe.Calls);
        }

        [Fact]
        public async Task A_call_from_an_older_client_leaves_a_newer_optional_parameter_at_its_default()
        {
            var probe = new Newer.Probe();
            var unmarshaller = new MarshallingFactory(RpcInputLimits.Default).GetUnmarshaller(new Host(probe));

            // The bytes carry three arguments, so the newer method's fourth parameter, notify,
            // takes its declared default of true.
            await unmarshaller.CallAsync(new ByteCallData(Marshal(p => p.Save(new DObject(), "c", null))), m => Task.CompletedTask);

            var args = Assert.Single(probe.Calls);
            Assert.Equal("c", args[1]);
            Assert.Equal(true, args[3]);
        }

        [Fact]
        public void Server_exceptions_cross_the_wire_as_themselves_unless_their_type_is_not_allowed()
        {
            // Sends an exception through the same encode and decode steps that carry a server
            // error to the caller.
            static Exception Pass(Exception ex)
            {
                using var stream = new MemoryStream(ProtoExceptionInfo.GetExceptionData(ex));
                return ProtoExceptionInfo.Deserialize(TransportSerializer.Deserialize<ProtoExceptionInfo>(stream));
            }

            var denied = Pass(new PilotException("no access to 5"));
            var foreign = Pass(new System.Security.SecurityException("forged"));

            Assert.IsType<PilotException>(denied);
            Assert.Equal("no access to 5", denied.Message);
            // A type that isn't allowed is rebuilt as a plain Exception, while its text is kept in
            // the message.
            Assert.Equal(typeof(Exception), foreign.GetType());
            Assert.Contains("forged", foreign.Message);
        }
    }
}
