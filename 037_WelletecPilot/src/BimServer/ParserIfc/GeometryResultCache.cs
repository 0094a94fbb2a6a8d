/*
 * Reuses geometry results for IFC face sets of identical shape. Each face set is copied into the
 * private protobuf contract classes below, which hold only polyloop points rounded to six
 * decimals. The copy is serialized and hashed with SHA-256, and the hash keys a concurrent
 * dictionary of results. Face sets the copy cannot represent bypass the dictionary and get a fresh
 * result from the factory. Entries live as long as the instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.DataClasses;
using ProtoBuf;
using Welletec.Pilot.Transport;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc
{
    public class GeometryResultCache : IGeometryResultCache
    {
        private readonly ConcurrentDictionary<string, BimGeometryResult> _cache = new ConcurrentDictionary<string, BimGeometryResult>();

        /// <summary>
        /// A surface model is keyed by the ordered list of its face sets, so reordering them
        /// changes the key; one face set that cannot be copied makes the whole model bypass the
        /// cache.
        /// </summary>
        public BimGeometryResult GetOrCreate(IIfcFaceBasedSurfaceModel faceSet, Func<BimGeometryResult> create)
        {
            List<HIfcConnectedFaceSet> serializables = new List<HIfcConnectedFaceSet>();            
            foreach (var connectedFaceSet in faceSet.FbsmFaces)
            {
                var serializable = ToSerializable(connectedFaceSet);
                if (serializable == null)
                    return create();
                serializables.Add(serializable);
            }           

            return GetOrCreate(serializables, create);
        }

        public BimGeometryResult GetOrCreate(IIfcConnectedFaceSet faceSet, Func<BimGeometryResult> create)
        {
            HIfcConnectedFaceSet serializable = ToSerializable(faceSet);
            if (serializable == null)
                return create();
            
            return GetOrCreate(serializable, create);
        }

        BimGeometryResult GetOrCreate(object protoSerializable, Func<BimGeometryResult> create)
        {
            var hash = Hash(protoSerializable);
            if (hash == null)
                return create();

            // Under contention the factory may run more than once for a key, but only one result
            // is stored and returned to every caller.
            return _cache.GetOrAdd(hash, bytes => create());
        }

        /// <summary>
        /// The key is the SHA-256 digest written as hyphenated hex text, such as "3F-A0-...".
        /// </summary>
        private static string Hash(object protoSerializable)
        {
            using (var sha = SHA256.Create())
            using (var ms = new MemoryStream())
            {                
                ProtoSerializer.Serialize(ms, protoSerializable);
                // Serializing leaves the stream at its end; without rewinding, ComputeHash would
                // hash no bytes and every input would share one key.
                ms.Position = 0;
                return BitConverter.ToString(sha.ComputeHash(ms));
            }
        }

        /// <summary>
        /// Returns null, meaning do not cache, when faces are missing, a face has no bounds, or a
        /// bound is not a polyloop; face and point order are kept.
        /// </summary>
        private static HIfcConnectedFaceSet ToSerializable(IIfcConnectedFaceSet faceSet)
        {
            if (faceSet?.CfsFaces == null)
                return null;

            var set = new HIfcConnectedFaceSet();
            foreach (var ifcFace in faceSet.CfsFaces)
            {
                if (ifcFace.Bounds == null)
                    return null;

                var face = new HIfcFace();
                set.CfsFaces.Add(face);

                foreach (var faceBound in ifcFace.Bounds)
                {
                    var polyLoop = faceBound.Bound as IIfcPolyLoop;
                    if (polyLoop == null)
                        return null;

                    var loop = new HIfcPolyLoop();
                    face.PolyLoops.Add(loop);

                    foreach (var p in polyLoop.Polygon)
                    {
                        loop.CartesianPoints.Add((Round(p.X), Round(p.Y), Round(p.Z)));
                    }
                }
            }

            return set;
        }

        // IIfcFaceBasedSurfaceModel contains IIfcConnectedFaceSet(s) which contains face(s)
        [ProtoContract]
        private class HIfcConnectedFaceSet
        {
            [ProtoMember(1)]
            public List<HIfcFace> CfsFaces { get; } = new List<HIfcFace>();
        }

        [ProtoContract]
        private class HIfcFace
        {
            [ProtoMember(1)]    // e.g. #202647=IFCFACE((#202645));
            public List<HIfcPolyLoop> PolyLoops { get; } = new List<HIfcPolyLoop>();
        }

        [ProtoContract]
        private class HIfcPolyLoop
        {
            [ProtoMember(1)] //  #202646=IFCPOLYLOOP((#138294,#58027,#58031));
            public List<(double, double, double)> CartesianPoints { get; } = new List<(double, double, double)>();
        }

        /// <summary>
        /// Lets tiny floating-point noise map to the same key, e.g. 1.23456789 becomes 1.234568.
        /// </summary>
        private static double Round(double value)
        {
            return Math.Round(value, 6);
        }
    }
}
