/*
 * Wraps an ICallService so that each CallAsync is timed and recorded as kind 2, whether it
 * succeeds or throws. On failure the exception is serialized to JSON, stored as UTF-8 bytes and
 * rethrown unchanged.
 */
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.CallRecorder
{
    public class CallRecorderAggregator : ICallService
    {
        private readonly CallRecorder _recorder;
        private readonly ICallService _realCallService;

        public CallRecorderAggregator(CallRecorder recorder, ICallService realCallService)
        {
            _recorder = recorder;
            _realCallService = realCallService;
        }

        public async Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
        {
            byte[] answerData = null;
            Stopwatch stopwatch = StartTimer();
            byte[] exceptionData = null;
            try
            {
                // Returning here still runs the finally block, which writes the row with the
                // answer.
                answerData = await _realCallService.CallAsync(data, allowUnauthorizedCalls, preferCompressed, continueOnCapturedContext);
                return answerData;
            }
            catch (System.Exception ex)
            {
                exceptionData = Encoding.UTF8.GetBytes(ProtoExceptionInfo.Serialize(ex).JsonData);
                // The bare throw keeps the original exception and its stack trace.
                throw;
            }
            finally
            {
                // This runs on both paths: on success exceptionData is null, and on failure
                // answerData is null.
                _recorder.SaveCallAsync(data, answerData, GetElapsedTime(stopwatch), exceptionData);
            }
        }

        private static Stopwatch StartTimer()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the watch and returns the whole elapsed milliseconds as an int.
        /// </summary>
        private static int GetElapsedTime(Stopwatch stopwatch)
        {
            stopwatch.Stop();
            return (int)stopwatch.ElapsedMilliseconds;
        }
    }
}
