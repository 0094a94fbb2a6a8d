using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    /// <summary>
    /// Shows a document's facsimiles over its first page and hands their changes to a modifier.
    /// </summary>
    public interface IFacsimileDrawer
    {
        void SetModifier(IFacsimileModifier facsimileModifier, bool isReadOnly);
        void RemoveFacsimiles();
        void DrawFacsimiles(IList<Facsimile> facsimiles);
    }
}
