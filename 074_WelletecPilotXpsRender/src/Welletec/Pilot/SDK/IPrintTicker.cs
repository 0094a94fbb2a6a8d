namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Интерфейс принтера, обрабатывающего печать документов
    /// </summary>
    public interface IPrintTicker
    {
    }
}
