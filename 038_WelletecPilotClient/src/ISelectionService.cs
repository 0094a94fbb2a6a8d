/*
 * Selects an object by its id.
 */
using System;

namespace Welletec.Pilot.Client
{
    public interface ISelectionService
    {
        void SelectObject(Guid id);
    }
}
