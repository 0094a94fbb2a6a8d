namespace Welletec.Pilot.Updater.Interface
{
    /// <summary>
    /// Интерфейс для обновляемого приложения (сервер или клиент)
    /// </summary>
    public interface IUpdatableApp
    {
        /// <summary>
        /// Nothing here checks the returned strings; implementations decide null or empty.
        /// </summary>
        string GetTag();

        string GetApplicationPath();

        string GetPlatform();

        string GetProductName();

        string GetLocalUpdatePath();
    }
}
