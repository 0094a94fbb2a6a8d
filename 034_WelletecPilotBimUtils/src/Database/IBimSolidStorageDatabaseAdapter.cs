/*
 * Disposable store of solids keyed by tessellation Guid and solid nodes keyed by node Guid. Solid
 * data, transforms and bounds are raw byte arrays. It also keeps a precision value and local
 * coordinates, starts its own transactions, and exposes a broken flag.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Welletec.Pilot.BimUtils.Database
{
    public interface IBimSolidStorageDatabaseAdapter : IDisposable
    {
        IDbTransaction BeginTransaction();
        void UpdateSolidNode(Guid nodeId, Guid tessellationId, int type, byte[] transform, byte[] bounds, bool isMesh);
        void UpdateSolid(Guid tessellationId, byte[] data);
        SolidDataStorageItem SelectSolidItem(Guid tessellationId);
        IEnumerable<SolidDataStorageItem> SelectSolids();
        IEnumerable<SolidStorageItem> SelectSolidNodes();
        void RemoveSolid(Guid tessellationId);
        void RemoveSolids();
        void RemoveNode(Guid nodeId);
        double SelectPrecision();
        void UpdatePrecision(double precision);
        void UpdateLocalCordinates(double x, double y, double z);
        string GetLocalCordinates();
        bool IsBroken { get; }
    }
}
