/*
 * Tests two candidate geometries for collision on one shared detector whose scene holds items
 * between calls, so a lock lets only one test run at a time. Each test adds both geometries'
 * meshes under separate set ids and runs the check. It then removes every item it added and
 * reports whether a collision was found.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    class CdCollisionDetectionThreadSafe
    {
        private readonly Net.CdCollisionDetection _collDetectorUtility;
        /// <summary>
        /// Held for the whole add-check-remove sequence; interleaved calls would mix items from
        /// different geometry pairs in one scene.
        /// </summary>
        private readonly object _lock = new object();

        public CdCollisionDetectionThreadSafe()
        {
             _collDetectorUtility = new Net.CdCollisionDetection();
        }

        public bool CheckCollisions(CandidateGeometry first, CandidateGeometry second, double toleranceDelta)
        {
            lock (_lock)
            {
                var sceneItemsOfFirst = new List<Net.CdSceneItem>();
                var sceneItemsOfSecond = new List<Net.CdSceneItem>();
                
                // Set ids 1 and 2 tag which geometry each scene item came from.
                var firstSetId = new IntPtr(1);
                var secondSetId = new IntPtr(2);

                foreach (var meshOfFirs in first.DeserializedMeshes)
                {
                    var bodySceneItem = _collDetectorUtility.AddInstance(null, meshOfFirs.GetMbItem(), new Net.MbPlacement3D(), firstSetId);
                    // The caller's tolerance is passed negated.
                    _collDetectorUtility.SetToleranceDelta(bodySceneItem, -toleranceDelta);
                    sceneItemsOfFirst.Add(bodySceneItem);
                }
                
                foreach (var meshOfSecond in second.DeserializedMeshes)
                {
                    var bodySceneItem = _collDetectorUtility.AddInstance(null, meshOfSecond.GetMbItem(), new Net.MbPlacement3D(), secondSetId);
                    _collDetectorUtility.SetToleranceDelta(bodySceneItem, -toleranceDelta);
                    sceneItemsOfSecond.Add(bodySceneItem);
                }

                var result = _collDetectorUtility.CheckCollisions();

                // Removing the added items keeps them from staying in the scene for later calls.
                foreach (var meshOfFirs in sceneItemsOfFirst)
                {
                    _collDetectorUtility.RemoveItem(meshOfFirs);
                }

                foreach (var meshOfSecond in sceneItemsOfSecond)
                {
                    _collDetectorUtility.RemoveItem(meshOfSecond);
                }

                // Any result other than CDM_FOUND yields false.
                return result == Net.CdmResult.CDM_FOUND;
            }
        }
    }
}
