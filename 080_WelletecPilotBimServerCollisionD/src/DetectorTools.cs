/*
 * Builds a bounding-volume hierarchy over the boxes of IFC items and answers box queries against
 * it. BuildTree first merges every finite, non-empty item box into one overall box. It then maps
 * each item's box centre into that box's unit cube and turns it into a Morton code, and items
 * sharing a code become one leaf. Leaves are paired level by level into a binary tree whose node
 * boxes enclose their children. BoxIntersect walks the tree breadth-first from the root and
 * returns the id and name of every reached childless node whose box touches the query box; each
 * BuildTree call replaces the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer;
using Welletec.Pilot.BimServer.CollisionDetector;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Net;
using Math = System.Math;
using Xbim.Common.Geometry;
using Guid = System.Guid;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>
    /// Holds one item's box, id and name together with the Morton code computed from its box
    /// centre, used only while grouping items into leaves.
    /// </summary>
    internal class IndexedSolid
    {
        internal ulong Index { get; set; }

        internal MbCube Cube { get; set; }

        internal IfcNodeId NodeId { get; set; } = IfcNodeId.Empty;

        internal string Name { get; set; } = "";
    }

    /// <summary>
    /// Tree node: a node with neither LeftNode nor RightNode is reported as a hit by BoxIntersect,
    /// while other nodes only carry the union box of their children; InnerNodes holds the extra
    /// solids of a shared Morton cell and stays null on every other node built here.
    /// </summary>
    internal class BVHNode
    {
        internal BVHNode LeftNode { get; set; }

        internal BVHNode RightNode { get; set; }

        internal Guid Id { get; set; } = Guid.Empty;

        internal MbCube Cube { get; set; }

        internal IfcNodeId NodeId { get; set; } = IfcNodeId.Empty;

        internal string Name { get; set; } = string.Empty;

        internal List<BVHNode> InnerNodes { get; set; }
    }

    /// <summary>
    /// Input record for one IFC item: its dimensions as an origin plus sizes, read by GetBbox, its
    /// id and name, and the tessellations with their placements.
    /// </summary>
    internal class IfcDimensionsSolidStorageItem
    {
        internal XbimRect3D Dimensions { get; set; }

        internal int Type { get; set; }

        internal bool ProcessAsMesh
        {
            // True as soon as any tessellation entry is flagged as a mesh; an empty list gives
            // false.
            get => TessellationIds.Any(y => y.IsMesh);
        }

        internal List<(Guid Solid, XbimMatrix3D Placement, bool IsMesh)> TessellationIds { get; set; } = [];

        internal IBimSolidStorage SolidStorage { get; set; }

        internal IfcNodeId NodeId { get; set; } = IfcNodeId.Empty;

        internal string Name { get; set; } = string.Empty;
    }

    internal class BimBVHTree
    {
        BVHNode _rootNode;
        /// <summary>
        /// Spreads the low 21 bits of a so that bit i lands at bit 3i, leaving two zero bits
        /// between neighbours; higher bits are masked away first. Example: a = 3 (bits 0 and 1)
        /// becomes bits 0 and 3, that is 9.
        /// </summary>
        ulong splitBy3(uint a)
        {
            ulong x = (((ulong)a & 0x1fffff) | ((ulong)a & 0x1fffff) << 32) & 0x1f00000000ffff;
            ulong x1 = (x | x << 16) & 0x1f0000ff0000ff;
            ulong x2 = (x1 | x1 << 8) & 0x100f00f00f00f00f;
            ulong x3 = (x2 | x2 << 4) & 0x10c30c30c30c30c3;
            return (x3 | x3 << 2) & 0x1249249249249249;
        }

        /// <summary>
        /// Interleaves three coordinates, expected in [0, 1], into one code: each is scaled by 2^21
        /// and truncated, then x takes bits 0, 3, 6..., y bits 1, 4, 7... and z bits 2, 5, 8....
        /// Example: 0.5 on every axis gives 2^20 each, so bits 60, 61 and 62 are set,
        /// 0x7000000000000000.
        /// </summary>
        ulong mortonEncode_magicbits(double iX, double iY, double iZ)
        {
            uint x = (uint)(Math.Truncate(iX * 2097152.0));
            uint y = (uint)(Math.Truncate(iY * 2097152.0));
            uint z = (uint)(Math.Truncate(iZ * 2097152.0));
            ulong answer = 0x0000000000000000;
            answer |= splitBy3(x) | splitBy3(y) << 1 | splitBy3(z) << 2;
            return answer;
        }

        /// <summary>
        /// A box counts as empty only when all six bounds are zero, since nothing smaller than
        /// double.Epsilon but zero exists; a flat box away from the origin is not empty.
        /// </summary>
        bool IsEmptyBox(MbCube cube)
        {

            return (Math.Abs(cube.GetXMax()) < double.Epsilon
                    && Math.Abs(cube.GetXMin()) < double.Epsilon
                    && Math.Abs(cube.GetYMax()) < double.Epsilon
                    && Math.Abs(cube.GetYMin()) < double.Epsilon
                    && Math.Abs(cube.GetZMax()) < double.Epsilon
                    && Math.Abs(cube.GetZMin()) < double.Epsilon
                   );
        }
        /// <summary>
        /// A box is treated as infinite when its volume evaluates to infinity, for example when one
        /// bound is infinite and the other lengths are finite and non-zero.
        /// </summary>
        bool IsInfiniteBox(MbCube cube)
        {
            return double.IsInfinity(cube.GetVolume());
        }

        /// <summary>
        /// Reads min x, y, z from gabarits[0..2] and max from gabarits[3..5]; the placement is
        /// applied only when it holds exactly 16 values, otherwise the box is returned
        /// untransformed.
        /// </summary>
        public static MbCube get_cube_with_placement(double[] gabarits, double[] placement)
        {

            MbCartPoint3D min = new MbCartPoint3D(gabarits[0], gabarits[1], gabarits[2]);
            MbCartPoint3D max = new MbCartPoint3D(gabarits[3], gabarits[4], gabarits[5]);
            MbCube rcube = new MbCube(min.GetX(), min.GetY(), min.GetZ(), max.GetX(), max.GetY(), max.GetZ());
            if (placement.Length == 16)
            {
                MbMatrix3D mat = BimCollissionDetectorUtils.ArrayTransformMatrix(placement);
                rcube.Transform(mat);
            }
            return rcube;
        }

        /// <summary>
        /// Grows target in place until it also encloses source; source is left unchanged.
        /// </summary>
        public void MergeCube(MbCube target, MbCube source)
        {
            target.SetXMax(Math.Max(source.GetXMax(), target.GetXMax()));
            target.SetYMax(Math.Max(source.GetYMax(), target.GetYMax()));
            target.SetZMax(Math.Max(source.GetZMax(), target.GetZMax()));

            target.SetXMin(Math.Min(source.GetXMin(), target.GetXMin()));
            target.SetYMin(Math.Min(source.GetYMin(), target.GetYMin()));
            target.SetZMin(Math.Min(source.GetZMin(), target.GetZMin()));
        }

        public static MbCube GetBbox(XbimRect3D cube)
        {
            // The max corner is origin plus size; e.g. X = 2 and SizeX = 3 give x from 2 to 5.
            return new MbCube(cube.X, cube.Y, cube.Z, cube.X + cube.SizeX, cube.Y + cube.SizeY, cube.Z + cube.SizeZ);
        }

        public static MbMatrix3D GetMatrix(XbimMatrix3D mat)
        {
            // Copies element by element, with the translation OffsetX, OffsetY, OffsetZ placed in
            // row 3, where Xbim keeps it in place of M41 to M43.
            MbMatrix3D trans3d = new MbMatrix3D();
            trans3d.El(0, 0, mat.M11);
            trans3d.El(0, 1, mat.M12);
            trans3d.El(0, 2, mat.M13);
            trans3d.El(0, 3, mat.M14);

            trans3d.El(1, 0, mat.M21);
            trans3d.El(1, 1, mat.M22);
            trans3d.El(1, 2, mat.M23);
            trans3d.El(1, 3, mat.M24);

            trans3d.El(2, 0, mat.M31);
            trans3d.El(2, 1, mat.M32);
            trans3d.El(2, 2, mat.M33);
            trans3d.El(2, 3, mat.M34);

            trans3d.El(3, 0, mat.OffsetX);
            trans3d.El(3, 1, mat.OffsetY);
            trans3d.El(3, 2, mat.OffsetZ);
            trans3d.El(3, 3, mat.M44);
            return trans3d;
        }

        /// <summary>
        /// Grows by the size of every batch passed to BuildTree, including items whose boxes were
        /// skipped, and is never reset although each build replaces the root.
        /// </summary>
        public int Count { get; private set; } = 0;

        public void BuildTree(ICollection<IfcDimensionsSolidStorageItem> iIndexedObjects, ICollisionDetectionContext context)
        {

            // Empty input returns early and keeps any previous root.
            if (!iIndexedObjects.Any()) return;

            Count += iIndexedObjects.Count;

            MbCube cubeAll = new MbCube();

            Dictionary<ulong, List<IndexedSolid> > mortonDictionary =
                new Dictionary<UInt64, List<IndexedSolid> >();
            // First pass: only finite, non-empty boxes enter the overall box, so they set the
            // normalisation range alone.
            foreach (IfcDimensionsSolidStorageItem solidItem in iIndexedObjects)
            {
                MbCube cube = GetBbox(solidItem.Dimensions);
                if (IsEmptyBox(cube))
                {
                    continue;
                }
                if (IsInfiniteBox(cube))
                {
                    context.ReportWarning($"BVHTree Infinite BBOX at {solidItem.NodeId.NodeId}");
                    continue;    
                }
                MergeCube(cubeAll, cube);
            }

            // Second pass indexes every item, including those the first pass skipped, grouping
            // them by Morton code so items whose centres fall into the same cell share one list.
            foreach (IfcDimensionsSolidStorageItem solidItem in iIndexedObjects)
            {
                MbCube cube = GetBbox(solidItem.Dimensions);
                IndexedSolid newSolid = new IndexedSolid() {Cube = cube, NodeId = solidItem.NodeId, Name = solidItem.Name};
                MbCartPoint3D centre = cube.Centre();
                //  приводим координаты центра bbox к кубу [0..1,0..1,0..1]
                double normX = (centre.GetX() - cubeAll.GetXMin()) / (cubeAll.GetXMax() - cubeAll.GetXMin());
                double normY = (centre.GetY() - cubeAll.GetYMin()) / (cubeAll.GetYMax() - cubeAll.GetYMin());
                double normZ = (centre.GetZ() - cubeAll.GetZMin()) / (cubeAll.GetZMax() - cubeAll.GetZMin());
                UInt64 morton = mortonEncode_magicbits(normX, normY, normZ);

                newSolid.Index = morton;
                if (mortonDictionary.ContainsKey(newSolid.Index))
                {
                    mortonDictionary[newSolid.Index].Add(newSolid);
                }
                else
                {
                    mortonDictionary[newSolid.Index] = new List<IndexedSolid>() { newSolid };
                }
            }

            // One leaf per Morton cell, taken in the dictionary's enumeration order.
            List<BVHNode> bvhLeafs = new List<BVHNode>(iIndexedObjects.Count());
            foreach (var mortonPair in mortonDictionary)
            {
                // Sorts by descending volume, so the largest box in a shared Morton cell comes
                // first and the smaller ones go into InnerNodes.
                mortonPair.Value.Sort((a, b) =>
                {
                    double vb = boxVolume(a.Cube);
                    double va = boxVolume(b.Cube);
                    return va.CompareTo(vb);
                });
                // A single-solid cell becomes a plain leaf carrying that solid's box, id and name.
                BVHNode leaf = new BVHNode();
                leaf.Cube = mortonPair.Value[0].Cube;
                leaf.NodeId = mortonPair.Value[0].NodeId;
                leaf.Name = mortonPair.Value[0].Name;
                // With InnerNodes, the leaf's Cube encloses all solids of the cell and the largest
                // solid moves into LeftNode, so each solid is tested against its own box.
                if (mortonPair.Value.Count > 1)
                {
                    leaf.InnerNodes = new List<BVHNode>();
                    for (int i = 1; i < mortonPair.Value.Count; ++i)
                    {
                        BVHNode node = new BVHNode();
                        node.Cube = mortonPair.Value[i].Cube;
                        node.NodeId = mortonPair.Value[i].NodeId;
                        node.Name = mortonPair.Value[i].Name;
                        leaf.InnerNodes.Add(node);
                    }
                    // The copy keeps the largest solid as a reportable leaf; the cell node drops
                    // id and name, as having LeftNode already stops it from being reported.
                    BVHNode first = new BVHNode() { Cube = leaf.Cube, NodeId = leaf.NodeId, Name = leaf.Name };
                    leaf.LeftNode = first;
                    leaf.NodeId = IfcNodeId.Empty;
                    leaf.Name = string.Empty;
                    // A fresh copy, so merging the inner boxes does not alter the largest solid's
                    // own box held by LeftNode.
                    leaf.Cube = new MbCube(first.Cube);
                    leaf.InnerNodes.ForEach(x => MergeCube(leaf.Cube, x.Cube));
                }
                bvhLeafs.Add(leaf);
            }


            // Builds the tree bottom-up: each round pairs neighbours (0,1), (2,3) and so on under
            // a new node with their union box, and an odd last node moves up unchanged. Example: 5
            // leaves give 3, then 2, then 1 root.
            while (bvhLeafs.Count > 1)
            {
                int sz = (bvhLeafs.Count + 1) / 2;
                BVHNode[] tmpNodes = new BVHNode[sz];
                for (int i = 0; i < sz; ++i)
                {
                    if (bvhLeafs.Count <= i * 2 + 1)
                    {
                        tmpNodes[i] = bvhLeafs[i * 2];
                    }
                    else
                    {
                        tmpNodes[i] = new BVHNode();
                        tmpNodes[i].LeftNode = bvhLeafs[i * 2];
                        tmpNodes[i].RightNode = bvhLeafs[i * 2 + 1];
                        MbCube tmp = new MbCube(tmpNodes[i].LeftNode.Cube);
                        MergeCube(tmp, tmpNodes[i].RightNode.Cube);
                        tmpNodes[i].Cube = tmp;
                    }
                }
                bvhLeafs = tmpNodes.ToList();
            }
            // The second pass puts every input item in the dictionary, so at least one leaf exists
            // here once the early return was passed.
            _rootNode = bvhLeafs[0];
        }

        /// <summary>
        /// Plain product of the three edge lengths, used to order solids within a cell.
        /// </summary>
        double boxVolume(MbCube cube)
        {
            return cube.GetLengthX() * cube.GetLengthY() * cube.GetLengthZ();
        }


        /// <summary>
        /// Returns (id, name) of each childless node whose box intersects cube, using a queue so
        /// the tree is searched breadth-first and subtrees whose box misses are skipped. An empty
        /// query box or a tree not yet built gives an empty list.
        /// </summary>
        public List<Tuple<IfcNodeId, string>> BoxIntersect(MbCube cube)
        {
            List<Tuple<IfcNodeId, string>> res = new List<Tuple<IfcNodeId, string>>();
            if (IsEmptyBox(cube))
                return res;
            if (_rootNode == null)
                return res;
            Queue<BVHNode> nodesQueue = new Queue<BVHNode>();
            nodesQueue.Enqueue(_rootNode);
            while (nodesQueue.Any())
            {
                BVHNode curNode = nodesQueue.Dequeue();
                // 1e-1 is passed as the tolerance argument of MbCube.Intersect.
                if (curNode.Cube.Intersect(cube, 1e-1))
                {
                    // Inner nodes of a cell are queued only when the cell's union box is hit; they
                    // have no children, so each is reported when its own box is hit too.
                    curNode.InnerNodes?.ForEach(x => nodesQueue.Enqueue(x));

                    // Only childless nodes are results; a cell node with InnerNodes has LeftNode
                    // set, so its cleared id is never returned.
                    if (curNode.LeftNode == null && curNode.RightNode == null)
                    {
                        res.Add(new Tuple<IfcNodeId, string>(curNode.NodeId, curNode.Name));
                    }
                    else
                    {
                        if (curNode.LeftNode != null)
                            nodesQueue.Enqueue(curNode.LeftNode);

                        if (curNode.RightNode != null)
                            nodesQueue.Enqueue(curNode.RightNode);
                    }
                }
            }
            return res;
        }
    }
}
