/*
 * Contract for fetching extension implementations of a class type as a sequence, and for listing
 * server extension info.
 */
namespace Welletec.Pilot.Common.Extensions
{
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;

    public interface IExtensionManager
    {
        IEnumerable<T> Resolve<T>() where T : class;
        IEnumerable<ServerExtensionInfo> ListExtensions();
    }
}
