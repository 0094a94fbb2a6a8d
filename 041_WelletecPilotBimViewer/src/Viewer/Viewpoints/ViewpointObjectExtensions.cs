/*
 * Reads the saved view settings of a viewpoint data object back into viewer types: its name,
 * camera, clip planes and boxes, node visibility, loaded model parts, screenshot and image. Most
 * values are XML text in the object's Attributes dictionary and are rebuilt by cached
 * XmlSerializer instances. Screenshot and state data first look for a named file in the object's
 * current file snapshot, opened through a caller-supplied IFileProvider. When there is no such
 * file, they fall back to attribute data. Has* checks only test whether a key or file exists, and
 * Get* methods return null when no source is found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints;

public static class ViewpointObjectExtensions
{
    /// <summary>
    /// Built once and shared by every call, because constructing an XmlSerializer for a type is
    /// costly.
    /// </summary>
    private static readonly XmlSerializer ClipPlaneSerializer = new XmlSerializer(typeof(List<ClipPlane>));
    private static readonly XmlSerializer ClipBoxSerializer = new XmlSerializer(typeof(List<ClipBoxData>));
    private static readonly XmlSerializer CameraPositionSerializer = new XmlSerializer(typeof(CameraPosition));
    private static readonly XmlSerializer ModelPartNodesVisibilityStateSerializer =
                                    new XmlSerializer(typeof(List<ModelPartNodesVisibilityState>));
    private static readonly XmlSerializer ByteArraySerializer = new XmlSerializer(typeof(byte[]));

    /// <summary>
    /// Returns an empty string when the key is missing, but null when the key exists with a null
    /// value.
    /// </summary>
    public static string GetNameFromAttributes(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.TryGetValue("name", out var data)
            ? data?.ToString()
            : string.Empty;
    }

    public static bool HasCameraPosition(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.ContainsKey("cameraPosition");
    }

    public static CameraPosition GetCameraPositionFromAttributes(this IDataObject viewpointObject)
    {
        CameraPosition result;
        // The attribute value must render, through ToString, as XML for a CameraPosition.
        // Malformed text makes Deserialize throw InvalidOperationException.
        if (viewpointObject.Attributes.TryGetValue("cameraPosition", out var data))
        {
            using var reader = new StringReader(data.ToString());
            result = (CameraPosition)CameraPositionSerializer.Deserialize(reader);
        }
        else
        {
            return null;
        }

        return result;
    }

    public static bool HasClipPlanes(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.ContainsKey("clipPlanes");
    }

    public static bool HasClipBoxes(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.ContainsKey("clipBoxes");
    }

    /// <summary>
    /// Returns true if either the inline attribute or a screenshot.png file is present, so the file
    /// lookup runs only when the attribute is absent.
    /// </summary>
    public static bool HasScreenshoot(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.ContainsKey("screenshot") ||
               viewpointObject.GetScreenshotFile() != null;
    }

    public static IFile GetScreenshotFile(this IDataObject viewpointObject)
    {
        return viewpointObject.GetViewpointFile("screenshot.png");
    }

    public static Bitmap GetScreenshot(this IDataObject viewpointObject, IFileProvider fileProvider)
    {
        var data = viewpointObject.GetScreenshotData(fileProvider);
        // The MemoryStream is left open because a Bitmap needs its source stream for as long as
        // the bitmap lives.
        return data != null ? new Bitmap(new MemoryStream(data)) : null;
    }

    public static byte[] GetScreenshotData(this IDataObject viewpointObject, IFileProvider fileProvider)
    {
        var file = viewpointObject.GetScreenshotFile();
        // If a file exists but no provider is given, the file is ignored and the inline attribute
        // is used instead.
        if (file != null && fileProvider != null)
        {
            using var inputStream = fileProvider.OpenRead(file);
            using var memoryStream = new MemoryStream();
            // Rewinds so the whole file is copied even if the provider hands back a stream that is
            // not at its start. This requires a seekable stream.
            inputStream.Seek(0, SeekOrigin.Begin);
            inputStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        return viewpointObject.GetScreenshotDataFromAttributes();
    }

    public static IFile GetViewpointFile(this IDataObject viewpointObject, string fileName)
    {
        // Picks the newest match by exact, case-sensitive name. For example, with two
        // screenshot.png files, the ascending sort by Created puts the later one last, and
        // LastOrDefault returns it. Returns null when there is no snapshot, no file list or no
        // match.
        return viewpointObject.ActualFileSnapshot?.Files?
            .Where(f => f.Name == fileName)
            .OrderBy(f => f.Created)
            .LastOrDefault();
    }

    /// <summary>
    /// Tries two sources in order: a file read through the provider, then a raw byte[] attribute
    /// passed to the same deserializer. An attribute holding any other type, such as a string, is
    /// skipped, and null is returned.
    /// </summary>
    private static T ReadStateData<T>(
        this IDataObject viewpointObject,
        IFileProvider fileProvider,
        string dataAttributeName,
        string fileName,
        Func<Stream, T> deserialize)
        where T : class
    {
        var file = viewpointObject.GetViewpointFile(fileName);
        if (file != null && fileProvider != null)
        {
            using var stream = fileProvider.OpenRead(file);
            stream.Seek(0, SeekOrigin.Begin);
            return deserialize(stream);
        }

        if (viewpointObject.Attributes.TryGetValue(dataAttributeName, out var legacyData) &&
            legacyData is byte[] legacyBytes)
        {
            using var legacyStream = new MemoryStream(legacyBytes);
            return deserialize(legacyStream);
        }

        return null;
    }

    /// <summary>
    /// Checks three sources: the binary attribute, the file and the older XML attribute.
    /// ReadStateData never reads the XML attribute, so the getters reach it through their own ??
    /// fallback.
    /// </summary>
    private static bool HasStateData(this IDataObject viewpointObject, string legacyAttributeName, string dataAttributeName, string fileName)
    {
        return viewpointObject.Attributes.ContainsKey(dataAttributeName) ||
               viewpointObject.GetViewpointFile(fileName) != null ||
               viewpointObject.Attributes.ContainsKey(legacyAttributeName);
    }

    public static bool HasLoadedStates(this IDataObject viewpointObject)
    {
        return viewpointObject.HasStateData("loadedStates", "loadedStatesData", "loadedStates.pb");
    }

    /// <summary>
    /// For an object that has only the XML "loadedStates" attribute, ReadStateData finds neither
    /// file nor bytes and returns null. The ?? then falls through to GetLoadedStatesFromAttributes.
    /// </summary>
    public static List<(Guid, bool)> GetModelPartsStates(this IDataObject viewpointObject, IFileProvider fileProvider)
    {
        return viewpointObject.ReadStateData(
                   fileProvider,
                   "loadedStatesData",
                   "loadedStates.pb",
                   ModelPartsLoadedStatesSerializer.Deserialize)
               ?? viewpointObject.GetLoadedStatesFromAttributes();
    }

    public static List<ClipPlane> GetClipPlanesFromAttributes(this IDataObject viewpointObject)
    {
        List<ClipPlane> result;
        if (viewpointObject.Attributes.TryGetValue("clipPlanes", out var data))
        {
            using var reader = new StringReader(data.ToString());
            result = (List<ClipPlane>)ClipPlaneSerializer.Deserialize(reader);
        }
        else
        {
            return null;
        }

        return result;
    }

    public static List<ClipBoxData> GetClipBoxesFromAttributes(this IDataObject viewpointObject)
    {
        List<ClipBoxData> result;
        if (viewpointObject.Attributes.TryGetValue("clipBoxes", out var data))
        {
            using var reader = new StringReader(data.ToString());
            result = (List<ClipBoxData>)ClipBoxSerializer.Deserialize(reader);
        }
        else
        {
            return null;
        }

        return result;
    }

    public static bool HasNodesVisibilityStates(this IDataObject viewpointObject)
    {
        return viewpointObject.HasStateData("nodesVisibility", "nodesVisibilityData", "nodesVisibility.pb");
    }

    public static List<ModelPartNodesVisibilityState> GetNodesVisibilityStates(this IDataObject viewpointObject, IFileProvider fileProvider)
    {
        // The namespace is written out in full because the private field
        // ModelPartNodesVisibilityStateSerializer has the same name as this class and would
        // otherwise be chosen.
        return viewpointObject.ReadStateData<List<ModelPartNodesVisibilityState>>(
                   fileProvider,
                   "nodesVisibilityData",
                   "nodesVisibility.pb",
                   Welletec.Pilot.BimUtils.Serialization.ModelPartNodesVisibilityStateSerializer.Deserialize)
               ?? viewpointObject.GetNodesVisibilityStatesFromAttributes();
    }

    public static List<ModelPartNodesVisibilityState> GetNodesVisibilityStatesFromAttributes(this IDataObject viewpointObject)
    {
        List<ModelPartNodesVisibilityState> result;
        if (viewpointObject.Attributes.TryGetValue("nodesVisibility", out var data))
        {
            using var reader = new StringReader(data.ToString());
            result = (List<ModelPartNodesVisibilityState>)ModelPartNodesVisibilityStateSerializer.Deserialize(reader);
        }
        else
        {
            return null;
        }

        return result;
    }

    /// <summary>
    /// Parses the attribute as an integer, and any nonzero value counts as true. For example, "2"
    /// gives true, while "0", a missing key or non-numeric text gives false.
    /// </summary>
    public static bool GetRemarkLoadedStatesFromAttributes(this IDataObject remakrItem)
    {
        return remakrItem.Attributes.TryGetValue("saveLoadedStates", out var data) &&
               int.TryParse(data.ToString(), out var saveLoaded) &&
               Convert.ToBoolean(saveLoaded);
    }

    public static List<(Guid, bool)> GetLoadedStatesFromAttributes(this IDataObject viewpointObject)
    {
        List<(Guid, bool)> result;
        if (viewpointObject.Attributes.TryGetValue("loadedStates", out var data))
        {
            // Unlike the other readers, this one builds a new serializer on every call instead of
            // using a cached field.
            var xmlSerializer = new XmlSerializer(typeof(List<(Guid, bool)>));
            using var reader = new StringReader(data.ToString());
            result = (List<(Guid, bool)>)xmlSerializer.Deserialize(reader);
        }
        else
        {
            return null;
        }

        return result;
    }

    public static bool HasImage(this IDataObject viewpointObject)
    {
        return viewpointObject.Attributes.ContainsKey("image");
    }

    public static Bitmap GetImageFromAttributes(this IDataObject viewpointObject)
    {
        if (viewpointObject.Attributes.TryGetValue("image", out var data) && data != null)
        {
            using var reader = new StringReader(data.ToString());
            // The attribute holds an XML-serialized byte array, whose content XmlSerializer reads
            // from base64 text. The stream stays undisposed for the Bitmap's lifetime.
            var stream = new MemoryStream((byte[])ByteArraySerializer.Deserialize(reader));
            return new Bitmap(stream);
        }

        return null;
    }

    /// <summary>
    /// Stores data in the same format as the image attribute. It is the last fallback in
    /// GetScreenshotData, used when no screenshot file can be read.
    /// </summary>
    private static byte[] GetScreenshotDataFromAttributes(this IDataObject viewpointObject)
    {
        if (viewpointObject.Attributes.TryGetValue("screenshot", out var data) && data != null)
        {
            using var reader = new StringReader(data.ToString());
            return (byte[])ByteArraySerializer.Deserialize(reader);
        }

        return null;
    }

}
