using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// An extension's object change processor with the id of the extension that registered it.
    /// </summary>
    public interface IExtensionObjectChangeProcessor
    {
        Guid ExtensionId { get; }
        IObjectChangeProcessor ChangeProcessor { get; }
    }
}
