namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    /// <summary>
    /// Admin commands sent over the pipe. Each long form has a short alias that must stay unique.
    /// </summary>
    public class PipeCommandNames
    {
        /// <summary>
        /// Connect command with its short form.
        /// </summary>
        public const string CONNECT_COMMAND = "--connect";
        public const string SHORT_CONNECT_COMMAND = "-c";

        // Запрос версии сервера
        public const string VERSION_COMMAND = "--version";
        public const string SHORT_VERSION_COMMAND = "-v";

        // Запрос состояния потоков
        public const string STATUS_COMMAND = "--status";
        public const string SHORT_STATUS_COMMAND = "-s";

        // Установка кол-ва потоков обработки
        public const string THREADS_COUNT_COMMAND = "--threads";
        public const string SHORT_THREADS_COUNT_COMMAND = "-t";

        // Установка кол-ва потоков обработки коллизий
        public const string COLLISION_DETECTOR_THREADS_COUNT_COMMAND = "--cthreads";
        public const string SHORT_COLLISION_DETECTOR_THREADS_COUNT_COMMAND = "-ct";

        // Проверка объектов на солидность
        public const string SOLID_CHECK_COMMAND = "--solidcheck";
        public const string SHORT_SOLID_CHECK_COMMAND = "-z";

        // Очистить очередь Bim сервера
        public const string START_CLEAR_QUEUE_ARGS = "clear";
    } 
}
