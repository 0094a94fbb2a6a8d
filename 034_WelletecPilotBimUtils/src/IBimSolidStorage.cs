/*
 * Stores per-node solid and mesh data keyed by tessellation id, with node entries keyed by node
 * id. Items can be stored with solid data, as meshes, or with only bounds and a transform, and
 * they can be removed and listed. The storage also keeps model-wide settings: precision, model
 * part id and placement. It reports a broken state and exposes its database file name.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IBimSolidStorage : IStorage
    {
        bool IsBroken { get; }

        string DatabaseFileName { get; }

        void StoreSolid(Guid nodeId, Guid tessId, int type, byte[] solid, byte[] bounds, byte[] transform);

        void StoreMesh(Guid nodeId, Guid tessId, int type, byte[] solid, byte[] bounds, byte[] transform);

        void StoreNodeWithoutData(Guid nodeId, Guid tessId, int type, byte[] bounds, byte[] transform, bool isMesh);

        void RemoveSolidItem(Guid tessId);

        SolidDataStorageItem GetSolidItem(Guid tessId);

        IEnumerable<SolidDataStorageItem> GetSolids();

        void CleanAndRefreshSolids();

        void RemoveSolidNode(Guid nodeId);

        IEnumerable<SolidStorageItem> GetSolidNodes();

        double GetPrecision();

        Guid GetModelPartId();

        void SetPrecision(double precision);

        void SetModelPartId(Guid id);

        void SetModelPartPlacement(ModelPartPlacement placement);

        ModelPartPlacement GetModelPartPlacement();
    }
}
