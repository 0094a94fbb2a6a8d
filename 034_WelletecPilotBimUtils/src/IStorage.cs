/*
 * Disposable storage with a settable Canceled flag and a transaction start.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    public interface IStorage : IDisposable
    {
        bool Canceled { get; set; }
        void InitTransaction();

    }
}
