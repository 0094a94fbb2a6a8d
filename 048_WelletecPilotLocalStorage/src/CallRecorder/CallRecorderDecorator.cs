/*
 * Creates one CallRecorder for the given file and shares it with every call service it decorates.
 * Disposing the decorator disposes that recorder, and after that the Save methods write nothing.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.CallRecorder
{
    public class CallRecorderDecorator : ICallServiceDecorator, IDisposable
    {
        private readonly CallRecorder _recorder;

        public CallRecorderDecorator(string filePath)
        {
            _recorder = new CallRecorder(filePath);
        }

        public ICallService Decorate(ICallService callService)
        {
            return new CallRecorderAggregator(_recorder, callService);
        }

        public void Dispose()
        {
            _recorder.Dispose();
        }
    }
}
