namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// Поведение при фатальной ошибке геометрического ядра: включённый обработчик завершает
    /// процесс, выключенный (BimEngine.Start) оставляет ошибку вызывающему коду.
    /// </summary>
    public static class FatalErrorHandler
    {
        public static bool IsEnabled { get; private set; } = true;

        public static void Enable(bool enable)
        {
            IsEnabled = enable;
        }
    }
}
