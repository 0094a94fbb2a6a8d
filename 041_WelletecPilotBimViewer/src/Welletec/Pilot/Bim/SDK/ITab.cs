using System;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A tab page the BIM add-in opened in the client (a model viewer, the BIM manager), by the
    /// client's id of the page.
    /// </summary>
    public interface ITab
    {
        Guid Id { get; }
    }
}
