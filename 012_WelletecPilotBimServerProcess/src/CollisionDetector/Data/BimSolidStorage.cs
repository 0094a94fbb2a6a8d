/*
 * Stores solids, meshes and their nodes in a database through an adapter; precision and local
 * coordinates also go to the adapter. The model part id and placement live only in fields of this
 * instance, starting as Guid.Empty and an empty placement. A transaction opened by InitTransaction
 * stays open until Dispose commits it, so writes made in between are committed together at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using log4net;
using Welletec.Pilot.BimServer.Process.Data;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector.Data
{
    class BimSolidStorage : IBimSolidStorage
    {
        private ILog _logger;
        private IDbTransaction _transaction;
        private Guid _modelPartId = Guid.Empty;
        private ModelPartPlacement _modelPartPlacement = ModelPartPlacement.EmptyModelPartPlacement();

        public string DatabaseFileName { get; set; } = string.Empty;

        public BimSolidStorage(IBimSolidStorageDatabaseAdapter adapter, string databaseFilename, ILog logger)
        {
            SolidsReaderWriter = adapter;
            DatabaseFileName = databaseFilename;
            _logger = logger;
        }


        public bool Canceled { get; set; }

        public bool IsBroken => SolidsReaderWriter.IsBroken;

        public IBimSolidStorageDatabaseAdapter SolidsReaderWriter { get; set; }

        public void Dispose()
        {
            if (_transaction != null)
            {
                // Dispose always commits an open transaction; this class has no rollback path.
                _transaction?.Commit();
                _transaction?.Dispose();
            }
            // The adapter is disposed even when no transaction was opened.
            SolidsReaderWriter.Dispose();
        }

        public double GetPrecision()
        {
            return SolidsReaderWriter.SelectPrecision();
        }

        public Guid GetModelPartId()
        {
            return _modelPartId;
        }

        public ModelPartPlacement GetModelPartPlacement()
        {
            return _modelPartPlacement;
        }

        public void SetPrecision(double precision)
        {
            SolidsReaderWriter.UpdatePrecision(precision);
        }

        public void SetLocalCoordinates(double x, double y, double z)
        {
            SolidsReaderWriter.UpdateLocalCordinates(x, y, z);
        }

        public string GetLocalCoordinates()
        {
            return SolidsReaderWriter.GetLocalCordinates();
        }

        public void SetModelPartId(Guid id)
        {
            _modelPartId = id;
        }

        public void SetModelPartPlacement( ModelPartPlacement placement)
        {
            _modelPartPlacement = placement;
        }

        public SolidDataStorageItem GetSolidItem(Guid tessId)
        {
            return SolidsReaderWriter.SelectSolidItem(tessId);
        }

        public IEnumerable<SolidDataStorageItem> GetSolids()
        {
            return SolidsReaderWriter.SelectSolids();
        }

        public IEnumerable<SolidStorageItem> GetSolidNodes()
        {
            return SolidsReaderWriter.SelectSolidNodes();
        }

        /// <summary>
        /// A second call replaces the held transaction, and only the latest one is committed at
        /// Dispose.
        /// </summary>
        public void InitTransaction()
        {
            _transaction = SolidsReaderWriter.BeginTransaction();
        }

        public void RemoveSolidItem(Guid tessId)
        {
            SolidsReaderWriter.RemoveSolid(tessId);
        }

        /// <summary>
        /// Clears all solids through the adapter's RemoveSolids.
        /// </summary>
        public void CleanAndRefreshSolids()
        {
            SolidsReaderWriter.RemoveSolids();
        }

        public void RemoveSolidNode(Guid nodeId)
        {
            SolidsReaderWriter.RemoveNode(nodeId);
        }

        public void StoreSolid(Guid nodeId, Guid tessId, int type, byte[] solid, byte[] bounds, byte[] transform)
        {
            // Writes the solid data under its tessellation id first, then the node row linking
            // nodeId to it with isMesh false. The adapter takes transform before bounds.
            SolidsReaderWriter.UpdateSolid(tessId, solid);
            SolidsReaderWriter.UpdateSolidNode(nodeId, tessId, type, transform, bounds, false);
        }

        public void StoreMesh(Guid nodeId, Guid tessId, int type, byte[] solid, byte[] bounds, byte[] transform)
        {
            SolidsReaderWriter.UpdateSolid(tessId, solid);
            // Same as StoreSolid, except the node is marked as a mesh.
            SolidsReaderWriter.UpdateSolidNode(nodeId, tessId, type, transform, bounds, true);
        }

        public void StoreNodeWithoutData(Guid nodeId, Guid tessId, int type, byte[] bounds, byte[] transform, bool isMesh)
        {
            // Writes only the node row and leaves any solid data for tessId as it is.
            SolidsReaderWriter.UpdateSolidNode(nodeId, tessId, type, transform, bounds, isMesh);
        }
    }
}
