/*
 * Declares an asynchronous contract that loads an INObject by its Guid.
 */
using System;
using System.Threading.Tasks;

using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IObjectLoader
    {
        Task<INObject> LoadObjectAsync(Guid id);
    }
}
