/*
 * Exposes a managed IIfcSolidStorage to native code. Native callers pass pointers, and the wrapper
 * reads ids from them, queries the storage and writes results as marshaled structs into memory the
 * caller supplies. The helpers here copy strings and arrays into CoTaskMem blocks. Each Get method
 * has a matching Free method that releases those nested allocations, so a caller must pass every
 * returned struct back to it once done. With no storage, the Get methods and RemoveSolid write
 * nothing and return, and GetProperty returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public partial class TIfcSolidStorageWrapper
    {
        /// <summary>
        /// Copies 16 doubles out of native memory into a new managed array.
        /// </summary>
        private SolidStoragePlacementItem GetStoragePlacementItem(ref TSolidStoragePlacementItem item)
        {
            var res = new SolidStoragePlacementItem
            {
                Placement = new double[16]
            };
            Marshal.Copy(item.Placement, res.Placement, 0, 16);
            return res;
        }

        /// <summary>
        /// Allocates a native block of 16 doubles that ReleasePlacement must free. A shorter array
        /// is padded with zeros, so 12 values leave the last 4 entries 0; a longer one has only its
        /// first 16 values copied.
        /// </summary>
        private TSolidStoragePlacementItem ConvertPlacementItem(SolidStoragePlacementItem item)
        {
            var place = new TSolidStoragePlacementItem()
            {
                Placement = Marshal.AllocCoTaskMem(16 * Marshal.SizeOf<double>())
            };
            if (item.Placement.Length < 16)
            {
                var matrix = new double[16];
                for (int i = 0; i < item.Placement.Length; i++)
                {
                    matrix[i] = item.Placement[i];
                }

                Marshal.Copy(matrix, 0, place.Placement, 16);
                return place;
            }
            Marshal.Copy(item.Placement, 0, place.Placement, 16);
            return place;
        }

        private void ReleasePlacement(TSolidStoragePlacementItem place)
        {
            Marshal.FreeCoTaskMem(place.Placement);
        }

        /// <summary>
        /// An empty dictionary gives a zero-valued map with nothing allocated. Otherwise each key
        /// is copied as an ANSI string and each value is marshaled into its own block. Two arrays
        /// of pointers to these are then allocated; FreeSolidMap releases them.
        /// </summary>
        private TSolidStorageItemMap GetStorageSolidsMap(IDictionary<string, SolidStorageItem> dictionary)
        {
            var map = new TSolidStorageItemMap();
            if (dictionary.Count == 0)
                return map;
            var keys = new IntPtr[dictionary.Count];
            var values = new IntPtr[dictionary.Count];
            var i = 0;
            foreach (var pair in dictionary)
            {
                keys[i] = Marshal.StringToCoTaskMemAnsi(pair.Key);
                values[i] = Marshal.AllocCoTaskMem(Marshal.SizeOf<TSolidStorageItem>());
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(GetStorageSolid(pair.Value), values[i], false);
                i++;
            }
            map.Keys = Marshal.AllocCoTaskMem(Marshal.SizeOf<IntPtr>() * dictionary.Count);
            Marshal.Copy(keys, 0, map.Keys, dictionary.Count);
            map.Values = Marshal.AllocCoTaskMem(Marshal.SizeOf<IntPtr>() * dictionary.Count);
            Marshal.Copy(values, 0, map.Values, dictionary.Count);
            map.Count = dictionary.Count;
            return map;
        }

        /// <summary>
        /// Both Id and a six-double Dimensions block are allocated here and freed by
        /// ReleaseStorageDimension; fewer than six input values are padded with zeros, and more are
        /// cut to six.
        /// </summary>
        private TDimensionsSolidStorageItem GetStorageDimension(DimensionsSolidStorageItem item)
        {
            var dimension = new TDimensionsSolidStorageItem()
            {
                Id = Marshal.StringToCoTaskMemAnsi(item.Id),
                Dimensions = Marshal.AllocCoTaskMem(6 * Marshal.SizeOf<double>())
            };
            if (item.Dimensions.Length < 6)
            {
                var dims = new double[6];
                for (int i = 0; i < item.Dimensions.Length; i++)
                {
                    dims[i] = item.Dimensions[i];
                }

                Marshal.Copy(dims, 0, dimension.Dimensions, 6);
                return dimension;
            }

            Marshal.Copy(item.Dimensions, 0, dimension.Dimensions, 6);
            return dimension;
        }

        private void ReleaseStorageDimension(ref TDimensionsSolidStorageItem dimension)
        {
            Marshal.FreeCoTaskMem(dimension.Id);
            Marshal.FreeCoTaskMem(dimension.Dimensions);
        }

        private readonly IIfcSolidStorage _solidStorage;

        public TIfcSolidStorageWrapper(IIfcSolidStorage storage)
        {
            _solidStorage = storage;
        }

        #region solids

        public void RemoveSolid(string elementId)
        {
            if (_solidStorage == null)
                return;
            _solidStorage.RemoveSolid(elementId);
        }

        /// <summary>
        /// item must already point to memory large enough for a TSolidStorageItem. This method
        /// fills that memory but does not allocate it, and FreeSolid later releases only the nested
        /// allocations.
        /// </summary>
        public void GetSolid(string id, ref IntPtr item)
        {
            if (_solidStorage == null)
                return;
            Marshal.StructureToPtr(GetStorageSolid(_solidStorage.GetSolid(id)), item, false);
        }

        public void FreeSolid(ref IntPtr item)
        {
            // Reads the struct back so its nested pointers can be freed, then DestroyStructure
            // releases the fields the marshaler owns; the block at item stays with the caller.
            var solid = new TSolidStorageItem();
            Marshal.PtrToStructure(item, solid);
            ReleaseSolid(ref solid);
            Marshal.DestroyStructure<TSolidStorageItem>(item);
        }

        /// <summary>
        /// ids is an array of count pointers to null-terminated ANSI strings, read in order before
        /// the storage is queried.
        /// </summary>
        public void GetSolidsOfStrings(System.IntPtr ids, int count, ref IntPtr items)
        {
            if (_solidStorage == null)
                return;
            var sourceIds = new System.IntPtr[count];
            Marshal.Copy(ids, sourceIds, 0, count);
            var i = 0;
            var cs_ids = new string[count];
            foreach (var id in sourceIds)
            {
                cs_ids[i] = Marshal.PtrToStringAnsi(id);
                i++;
            }
            var solids = _solidStorage.GetSolids(cs_ids);
            Marshal.StructureToPtr(GetStorageSolids(solids), items, false);
        }

        public void GetSolids(ref IntPtr map)
        {
            if (_solidStorage == null)
                return;
            var solids = _solidStorage.GetSolids();
            Marshal.StructureToPtr(GetStorageSolidsMap(solids), map, false);
        }

        public void FreeSolidMap(ref IntPtr map)
        {
            var solidMap = new TSolidStorageItemMap();
            Marshal.PtrToStructure(map, solidMap);
            ReleaseSolidMap(ref solidMap);
            Marshal.DestroyStructure<TSolidStorageItemMap>(map);
        }

        public void FreeSolids(ref IntPtr items)
        {
            var solids = new TSolidStorageItems();
            Marshal.PtrToStructure(items, solids);
            ReleaseSolids(ref solids);
            Marshal.DestroyStructure<TSolidStorageItems>(items);
        }
        
        public void GetDimensions(ref IntPtr dimensions)
        {
            if (_solidStorage == null)
                return;
            var cs_dims = _solidStorage.GetDimensions();
            Marshal.StructureToPtr(GetStorageDimensions(cs_dims), dimensions, false);
        }


        public void FreeDimensions(ref IntPtr dimensions)
        {
            var solidDims = new TDimensionsSolidStorageItems();
            Marshal.PtrToStructure(dimensions, solidDims);
            ReleaseStorageDimensions(ref solidDims);
            Marshal.DestroyStructure(dimensions, typeof(TDimensionsSolidStorageItems));
            // Only this Free method also resets the caller's pointer to zero.
            dimensions = IntPtr.Zero;
        }

        #endregion


        public void StoreProperty(string key, string value)
        {
            if (_solidStorage == null)
                return;
            _solidStorage.StoreProperty(key, value);
        }

        public string GetProperty(string key)
        {
            // Returns an empty string, not null, when there is no storage.
            return _solidStorage != null ? _solidStorage.GetProperty(key) : "";
        }
    }
}
