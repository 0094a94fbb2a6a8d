/*
 * Delegate form of the asynchronous load-an-INObject-by-Guid contract.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public delegate Task<INObject> ObjectLoaderDelegate(Guid id);
}
