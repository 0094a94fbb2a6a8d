/*
 * Receives model data from native IFC parsing as structs, raw pointers and byte lengths, converts
 * it to managed types and forwards each item to the wrapped IBimObjectStorage. Strings passed with
 * sizes are decoded as UTF-8, and id strings as ANSI. An id of exactly 22 characters is read as an
 * IFC compressed GUID, and any other non-empty id as standard GUID text. Attribute values arrive
 * as arrays of strings plus a type code and are turned into a typed DValue, with numbers and dates
 * parsed in en-US format. Exceptions are not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.Data.BimObjectStorage
{
    internal partial class BimNativeObjectStorage : IBimNativeObjectStorage
    {
        /// <summary>
        /// Owned by this object: Dispose disposes it.
        /// </summary>
        private readonly IBimObjectStorage _storage;
        private readonly Encoding _utfEncoding = Encoding.UTF8;

        public BimNativeObjectStorage(IBimObjectStorage storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public void Dispose()
        {

            _storage.Dispose();
        }

        public bool AddObject(IfcNativeData.TIfcNode node)
        {
            // Always returns true; a failed conversion or store shows up only as an exception.
            var convNode = GetIfcNode(ref node);
            _storage.AddObject(convNode);
            return true;
        }

        public bool ModifyObject(IfcNativeData.TIfcNode node)
        {
            var convNode = GetIfcNode(ref node);
            _storage.ModifyObject(convNode);
            return true;
        }

        /// <summary>
        /// ids points to an array of count pointers, each to a null-terminated ANSI id string. Null
        /// or empty entries are skipped. Guid.Parse throws on any other text that is not 22
        /// characters long and not a valid GUID, and then nothing is removed.
        /// </summary>
        public void RemoveObjects(System.IntPtr ids, int count)
        {
            var ptrs = new System.IntPtr[count];
            Marshal.Copy(ids, ptrs, 0, count);
            var convIds = new List<Guid>();
            for (var i = 0; i < count; i++)
            {
                var id = Marshal.PtrToStringAnsi(ptrs[i]);
                if (string.IsNullOrEmpty(id))
                    continue;
                convIds.Add(id.Length == 22 ? IfcGuid.FromIfcGuid(id) : Guid.Parse(id));
            }
            _storage.RemoveObjects(convIds);
        }

        /// <summary>
        /// Returns without storing anything if either id is null or empty. Unlike objectGuid, guid
        /// is always decoded as an IFC compressed GUID whatever its length, and isCloudPoint picks
        /// which conversion reads the native mesh.
        /// </summary>
        public void AddTessellation(string guid, string objectGuid, IfcNativeData.TModelMesh mesh, bool isCloudPoint)
        {
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(objectGuid))
            {
                return;
            }
            var convGuid = IfcGuid.FromIfcGuid(guid);
            var convObjectGuid = objectGuid.Length == 22 ? IfcGuid.FromIfcGuid(objectGuid) : Guid.Parse(objectGuid);
            var convMesh = isCloudPoint ? GetModelMeshForCloudPoint(ref mesh) : GetModelMesh(ref mesh);
            _storage.AddTessellation(convGuid, convObjectGuid, convMesh);
        }

        /// <summary>
        /// Name and value are UTF-8 bytes with explicit byte counts, so neither needs a terminator;
        /// a null pointer or a non-positive size gives an empty string.
        /// </summary>
        public void AddAttribute(IntPtr name, int nameSize, IntPtr value, int valueSize)
        {
            var convName = GetUtf8String(ref name, nameSize);
            var convValue = GetUtf8String(ref value, valueSize);
            _storage.AddAttribute(convName, convValue);
        }

        public void AddGeoData(IfcNativeData.TGeoData geo)
        {
            var convGeo = new GeoData();
            // Latitude, longitude, altitude and the true north components are set only when their
            // Has flag is set and are skipped otherwise; the three origin offsets are always
            // copied.
            if (geo.HasLatitude)
                convGeo.SetLatitude(geo.Latitude);
            if (geo.HasLongitude)
                convGeo.SetLongitude(geo.Longitude);
            if (geo.HasAltitude)
                convGeo.SetAltitude(geo.Altitude);
            if (geo.HasTrueNorthX)
                convGeo.SetTrueNorthX(geo.TrueNorthX);
            if (geo.HasTrueNorthY)
                convGeo.SetTrueNorthY(geo.TrueNorthY);
            convGeo.SetOriginOffsetX(geo.originOffsetX);
            convGeo.SetOriginOffsetY(geo.originOffsetY);
            convGeo.SetOriginOffsetZ(geo.originOffsetZ);
            _storage.SetGeoData(convGeo);
        }

        public void AddVirtualOrigin(IfcNativeData.TVirtualOrigin virtualOrigin)
        {
            var convVirtualOrigin = new VirtualOrigin
            {
                X = virtualOrigin.X,
                Y = virtualOrigin.Y,
                Z = virtualOrigin.Z
            };
            _storage.SetVirtualOrigin(convVirtualOrigin);
        }

        /// <summary>
        /// size is a byte count, not a character count. Decoding first counts the characters and
        /// then fills an array of that length, so the two-byte UTF-8 sequence C3 A9 with size 2
        /// yields a one-character string.
        /// </summary>
        private string GetUtf8String(ref IntPtr src, int size)
        {
            if (size <= 0 || src == IntPtr.Zero)
            {
                return string.Empty;
            }
            var utf8Bytes = new byte[size];
            Marshal.Copy(src, utf8Bytes, 0, size);
            var chars = new char[_utfEncoding.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
            _utfEncoding.GetChars(utf8Bytes, 0, utf8Bytes.Length, chars, 0);
            return new string(chars);
        }

        private MeshProperties GetMeshProperties(ref IfcNativeData.TMeshProperties prop)
        {
            var properties = new MeshProperties
            {
                MeshColor = prop.Color,
                MeshPlacement = new double[16]
            };
            // Copies exactly 16 doubles out of the native buffer, so the result does not refer to
            // native memory afterwards.
            Marshal.Copy(prop.Placement, properties.MeshPlacement, 0, 16);
            return properties;
        }

        /// <summary>
        /// val holds Count strings as parallel native arrays of pointers and byte sizes. An empty
        /// DValue is returned for Count 0, a null Value pointer, an unknown type code or a value
        /// that fails with FormatException. Other parse errors are not caught, such as the
        /// OverflowException from "99999999999" as tvInteger. Scalar types read only the first
        /// string.
        /// </summary>
        private DValue GetDValue(ref IfcNativeData.TValue val)
        {
            var v = new DValue();
            if (val.Count == 0 || val.Value == IntPtr.Zero)
                return v;
            var sizes = new int[val.Count];
            Marshal.Copy(val.StringSizes, sizes, 0, val.Count);
            var strings = new IntPtr[val.Count];
            Marshal.Copy(val.Value, strings, 0, val.Count);
            var strSharp = new string[val.Count];
            for (int i = 0; i < val.Count; i++)
            {
                strSharp[i] = GetUtf8String(ref strings[i], sizes[i]);
            }
            
            // useUserOverride false keeps local settings from changing the format, so "1.5" parses
            // as one and a half on any server culture.
            var enUsNumberFormat = new CultureInfo("en-US", false).NumberFormat; //Для парсинга числовых значений
            // tvArrayInteger values are kept as the raw string array and are not parsed to
            // numbers.
            if (val.Type == (int)IfcNativeData.TValue.TTypeValue.tvArrayInteger)
            {
                v = strSharp;
                return v;
            }
            // Every element must parse: one bad element, for example "x" in "2", "x", makes the
            // whole attribute an empty DValue rather than a partial array.
            if (val.Type == (int)IfcNativeData.TValue.TTypeValue.tvArrayIntegerEnumerate)
            {
                try
                {
                    var actualValues = new int[val.Count];
                    for (int i = 0; i < val.Count; i++)
                    {
                        actualValues[i] = int.Parse(strSharp[i], NumberStyles.Integer, enUsNumberFormat);
                    }

                    v = actualValues;
                    return v;
                }
                catch (FormatException)
                {
                    
                }
                return v;
            }
            switch ((IfcNativeData.TValue.TTypeValue)val.Type)
            {
                case (IfcNativeData.TValue.TTypeValue.tvString):
                    {
                        v = strSharp[0];
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvInteger):
                    {
                        try
                        {
                            v = int.Parse(strSharp[0], NumberStyles.Integer, enUsNumberFormat);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvDouble):
                    {
                        try
                        {
                            v = double.Parse(strSharp[0], NumberStyles.Float, enUsNumberFormat);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvBool):
                    {
                        try
                        {
                            // bool.Parse accepts only "true" or "false" in any letter case, with
                            // surrounding white space allowed.
                            v = bool.Parse(strSharp[0]);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvDecimal):
                    {
                        try
                        {
                            v = decimal.Parse(strSharp[0], NumberStyles.Float, enUsNumberFormat);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvGuid):
                    {
                        try
                        {
                            // As with the guid in AddTessellation, this is always decoded as an
                            // IFC compressed GUID.
                            v = IfcGuid.FromIfcGuid(strSharp[0]);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvLogical):
                    {
                        // Only "true" or "false" in any letter case sets a value; any other text
                        // leaves v empty.
                        if (strSharp[0].ToLower() == "true")
                        {
                            v = true;
                        } else if (strSharp[0].ToLower() == "false")
                        {
                            v = false;
                        }
                        return v;
                    }
                case (IfcNativeData.TValue.TTypeValue.tvDataTime):
                    {
                        try
                        {
                            // AssumeUniversal treats text without a zone as UTC; without
                            // AdjustToUniversal the parsed result is converted to local time.
                            v = DateTime.Parse(strSharp[0], new CultureInfo("en-US", false).DateTimeFormat, DateTimeStyles.AssumeUniversal);
                        }
                        catch (FormatException)
                        {
                            
                        }
                        return v;
                    }
                default:
                    return v;
            }
        }
    }
}
