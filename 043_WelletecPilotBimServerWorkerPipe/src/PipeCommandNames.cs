/*
 * Defines the flag strings a pipe command can carry. Each one comes as a long form with a double
 * dash and a short alias with a single dash, so a parser can accept either spelling for the same
 * action. The constants are plain strings with no behaviour of their own.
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

        public const string CONNECT_RABBIT_MQ_COMMAND = "--rabbitmq";
        public const string SHORT_CONNECT_RABBIT_MQ_COMMAND = "-rmq";

        public const string SOLID_CHECK_COMMAND = "--solidcheck";
        public const string SHORT_SOLID_CHECK_COMMAND = "-z";

        /// <summary>
        /// This is an argument value rather than a flag, so it has no dash prefix and no short
        /// alias.
        /// </summary>
        public const string START_CLEAR_QUEUE_ARGS = "clear";
    }
}
