using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Automation
{
    /// <summary>
    /// Read access an automation step has to the objects and types of the database.
    /// </summary>
    public interface IAutomationBackend
    {
        IDataObject GetObject(Guid id);
        IDictionary<int, IType> GetTypes();
    }
}
