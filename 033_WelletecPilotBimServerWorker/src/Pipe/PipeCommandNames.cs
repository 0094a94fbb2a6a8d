/*
 * Pairs each long command-line flag with its short form and adds the argument value "clear"; the
 * short forms must stay distinct from one another.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeCommandNames
    {
        public const string CONNECT_COMMAND = "--connect";
        public const string SHORT_CONNECT_COMMAND = "-c";
        public const string VERSION_COMMAND = "--version";
        public const string SHORT_VERSION_COMMAND = "-v";
        public const string STATUS_COMMAND = "--status";
        public const string SHORT_STATUS_COMMAND = "-s";
        public const string THREADS_COUNT_COMMAND = "--threads";
        public const string SHORT_THREADS_COUNT_COMMAND = "-t";
        public const string COLLISION_DETECTOR_THREADS_COUNT_COMMAND = "--cthreads";
        public const string SHORT_COLLISION_DETECTOR_THREADS_COUNT_COMMAND = "-ct";
        /// <summary>
        /// -s already belongs to status, so solid check uses -z, and the collision-detector threads
        /// flag uses the two-letter -ct.
        /// </summary>
        public const string SOLID_CHECK_COMMAND = "--solidcheck";
        public const string SHORT_SOLID_CHECK_COMMAND = "-z";
        public const string START_CLEAR_QUEUE_ARGS = "clear";
    }
}
