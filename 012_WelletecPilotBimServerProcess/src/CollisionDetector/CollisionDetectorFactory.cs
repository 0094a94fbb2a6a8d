/*
 * Creates a collision detector service for a pair of model parts. The two reference types are
 * looked up by name once, in the constructor. Each call classifies both parts against them, reads
 * the detector settings for the given journal and applies them to a new
 * ServerCollisionDetectorService before returning it.
 */
using System;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    class CollisionDetectorFactory : ICollisionDetectorFactory
    {
        private readonly ICollisionDetectorSettingsReader _settingsReader;
        private readonly IDataSource _dataSource;
        private readonly INType _ifcModelPartTypeId;
        private readonly INType _solidModelPartTypeId;

        public CollisionDetectorFactory(ICollisionDetectorSettingsReader settingsReader, IDataSource dataSource)
        {
            _settingsReader = settingsReader;
            _dataSource = dataSource;
            _ifcModelPartTypeId = _dataSource.GetType("bim_modelPart");
            _solidModelPartTypeId = _dataSource.GetType("bim_modelPart_other3Dmodel");
        }

        public ICollisionDetectorService GetNewCollisionDetector(Guid journalId, Guid leftModelPartId, Guid rightModelPartId)
        {
            int leftModelPartType = GetModelPartType(leftModelPartId);
            int rightModelPartType = GetModelPartType(rightModelPartId);
            // Settings are read per journal, so two detectors for the same parts can differ by
            // journal.
            CollisionDetectorParams collisionDetectorParams = _settingsReader.ReadSettings(journalId);
            ServerCollisionDetectorService collisionDetectorServicee = new ServerCollisionDetectorService(leftModelPartType, rightModelPartType);
            collisionDetectorServicee.SetParameters(collisionDetectorParams);
            return collisionDetectorServicee;
        }

        /// <summary>
        /// Maps a part to a type code by comparing its TypeId with the stored types: bim_modelPart
        /// gives 1, bim_modelPart_other3Dmodel gives 2, and any other type gives 0.
        /// </summary>
        private int GetModelPartType(Guid modelPartId)
        {
            var part = IfcSolidDetectorUtils.GetModelPartObject(modelPartId, _dataSource);
            return part.TypeId == _ifcModelPartTypeId.Id
                ? 1
                : part.TypeId == _solidModelPartTypeId.Id
                    ? 2
                    : 0;
        }
    }
}
