/*
 * Context passed to collision detection: it reports progress, collisions, errors and warnings,
 * checks for cancellation, and exposes model parts by Guid, their type and placement, the
 * collision count and service settings.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface ICollisionDetectionContext : IDisposable
    {
        /// <summary>
        /// Проверка на отмену
        /// </summary>
        void ThrowIfCanceled();
        void ReportProgressAndThrowIfCanceled(int totalCount, int progressCount, int issuesCount, int state);
        /// <summary>
        /// Each collision carries both node ids with their int types, a mesh, a transformation
        /// array, a volume and a weak flag.
        /// </summary>
        void ReportNewCollision(IfcNodeId id1, int type1, IfcNodeId id2, int type2, ModelMesh collisionMeshe, double[] transformation, double collisionVolume, bool isWeak);

        int CollisionCount { get; }
        Dictionary<Guid, INObject> ModelParts { get; } 
        int GetModelPartType(Guid partId);
        double[] GetModelPartPlacement(Guid partId);
        ServiceSettings ServiceSettings { get; }
        void ReportError(Exception ex);
        void ReportWarning(string warning);
    }
}
