namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Данные необходимые для создания принтера
    /// </summary>
    public interface IPrintTickerArgs
    {
    }
}
