/*
 * Defines command-line switch strings, each with a long double-dash form and a short single-dash
 * form, plus one plain argument value, clear.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public class PipeCommandNames
    {
        public const string CONNECT_COMMAND = @"--connect";
        public const string SHORT_CONNECT_COMMAND = @"-c";
        public const string VERSION_COMMAND = @"--version";
        public const string SHORT_VERSION_COMMAND  = @"-v";
        public const string STATUS_COMMAND = @"--status";
        public const string SHORT_STATUS_COMMAND = @"-s";
        public const string THREADS_COUNT_COMMAND = @"--threads";
        public const string SHORT_THREADS_COUNT_COMMAND = @"-t";
        public const string COLLISION_DETECTOR_THREADS_COUNT_COMMAND = @"--cthreads";
        public const string SHORT_COLLISION_DETECTOR_THREADS_COUNT_COMMAND = @"-ct";
        /// <summary>
        /// The short form is -z, because -s belongs to the status switch.
        /// </summary>
        public const string SOLID_CHECK_COMMAND = @"--solidcheck";
        public const string SHORT_SOLID_CHECK_COMMAND = @"-z";

        /// <summary>
        /// Has no dash prefix, so it is an argument value rather than a switch.
        /// </summary>
        public const string START_CLEAR_QUEUE_ARGS = "clear";
    }
}
