using System;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Provides methods to navigate to an object within main application
    /// </summary>
    public interface INavigation
    {
        /// <summary>
        /// Overloads differ in tab choice, version timestamp and pass-through arguments.
        /// </summary>
        void ShowObject(Guid objectId);
        void ShowObject(Guid objectId, bool openNewTab);

        void ShowObject(Guid objectId, DateTime version);
        void ShowObject(Guid objectId, DateTime version, object[] args);
    }
}
