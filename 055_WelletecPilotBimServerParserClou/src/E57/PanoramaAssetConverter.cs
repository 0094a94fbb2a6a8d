/*
 * Converts an E57 2D image record into a PanoramaAsset: it copies identity, pose and sensor
 * metadata, stores the image bytes in the given ImageStore under a new Guid, and fills in the
 * projection kind and its parameters. ConvertFromE57 runs CreateBaseAsset, then CreateImage, then
 * FillProjection. Both of the last two take the first non-null representation in the same order:
 * spherical, cylindrical, pinhole, then visual reference. The stored image and the projection
 * values therefore always come from the same representation. A record with no representation
 * throws NotSupportedException from CreateImage before anything is added to the store.
 */
using System;
using Welletec.Pilot.BimUtils.Panorama;
using ASTM_E57;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    internal static class PanoramaAssetConverter
    {
        public static PanoramaAsset ConvertFromE57(
            E57Image2D source,
            ImageStore imageStore)
        {
            PanoramaAsset asset = CreateBaseAsset(source);

            // The image is stored before the projection is filled. Because both methods check the
            // representations in the same order, FillProjection cannot throw once CreateImage has
            // succeeded.
            asset.Image = CreateImage(source, imageStore);
            FillProjection(asset, source);

            return asset;
        }

        /// <summary>
        /// Blank or whitespace-only text fields become null. AcquisitionTimeUtc is null when the
        /// source has no acquisition time.
        /// </summary>
        private static PanoramaAsset CreateBaseAsset(E57Image2D source)
        {
            return new PanoramaAsset
            {
                LinkedScanId = NullIfWhiteSpace(source.AssociatedData3DGuid),
                Name = NullIfWhiteSpace(source.Name),
                Position = CreatePosition(source),
                RotationWxyz = CreateRotation(source),

                AcquisitionTimeUtc = source.AcquisitionDateTime?.DateTime,

                SensorVendor = NullIfWhiteSpace(source.SensorVendor),
                SensorModel = NullIfWhiteSpace(source.SensorModel),
                SensorSerialNumber = NullIfWhiteSpace(source.SensorSerialNumber)
            };
        }

        /// <summary>
        /// Returns the pose translation as [X, Y, Z], or null when the record has no pose.
        /// </summary>
        private static double[] CreatePosition(E57Image2D source)
        {
            if (source.Pose == null)
            {
                return null;
            }

            var translation = source.Pose.Translation;

            return new double[]
            {
                translation.X,
                translation.Y,
                translation.Z
            };
        }

        /// <summary>
        /// The quaternion is laid out scalar first as [W, X, Y, Z], the layout the RotationWxyz
        /// property expects. It is null without a pose.
        /// </summary>
        private static double[] CreateRotation(E57Image2D source)
        {
            if (source.Pose == null)
            {
                return null;
            }

            return new double[]
            {
                source.Pose.Rotation.W,
                source.Pose.Rotation.X,
                source.Pose.Rotation.Y,
                source.Pose.Rotation.Z
            };
        }

        /// <summary>
        /// Only the first non-null representation is used, and any later ones are ignored.
        /// Spherical and visual reference set only width and height. Cylindrical adds the radius
        /// and the vertical principal point. Pinhole adds the focal length, both principal point
        /// coordinates and the pixel size.
        /// </summary>
        private static void FillProjection(
            PanoramaAsset asset,
            E57Image2D source)
        {
            if (source.SphericalRepresentation != null)
            {
                asset.Kind = PanoramaKind.Spherical;
                asset.WidthPx = source.SphericalRepresentation.ImageWidth;
                asset.HeightPx = source.SphericalRepresentation.ImageHeight;
                return;
            }

            if (source.CylindricalRepresentation != null)
            {
                var cylindrical = source.CylindricalRepresentation;

                asset.Kind = PanoramaKind.Cylindrical;
                asset.WidthPx = cylindrical.ImageWidth;
                asset.HeightPx = cylindrical.ImageHeight;
                asset.RadiusMeters = cylindrical.Radius;
                asset.PrincipalPointYPx = cylindrical.PrincipalPointY;

                return;
            }

            if (source.PinholeRepresentation != null)
            {
                var pinhole = source.PinholeRepresentation;

                asset.Kind = PanoramaKind.Perspective;
                asset.WidthPx = pinhole.ImageWidth;
                asset.HeightPx = pinhole.ImageHeight;
                asset.FocalLengthMeters = pinhole.FocalLength;
                asset.PrincipalPointXPx = pinhole.PrincipalPointX;
                asset.PrincipalPointYPx = pinhole.PrincipalPointY;
                asset.PixelWidthMeters = pinhole.PixelWidth;
                asset.PixelHeightMeters = pinhole.PixelHeight;

                return;
            }

            if (source.VisualReferenceRepresentation != null)
            {
                asset.Kind = PanoramaKind.VisualReference;
                asset.WidthPx = source.VisualReferenceRepresentation.ImageWidth;
                asset.HeightPx = source.VisualReferenceRepresentation.ImageHeight;
                return;
            }

            throw new NotSupportedException("E57 image representation is not supported.");
        }

        private static PanoramaImage CreateImage(
            E57Image2D source,
            ImageStore imageStore)
        {
            if (source.SphericalRepresentation != null)
            {
                return CreateImage(
                    source.SphericalRepresentation.JpegImage,
                    source.SphericalRepresentation.PngImage,
                    imageStore);
            }

            if (source.CylindricalRepresentation != null)
            {
                return CreateImage(
                    source.CylindricalRepresentation.JpegImage,
                    source.CylindricalRepresentation.PngImage,
                    imageStore);
            }

            if (source.PinholeRepresentation != null)
            {
                return CreateImage(
                    source.PinholeRepresentation.JpegImage,
                    source.PinholeRepresentation.PngImage,
                    imageStore);
            }

            if (source.VisualReferenceRepresentation != null)
            {
                return CreateImage(
                    source.VisualReferenceRepresentation.JpegImage,
                    source.VisualReferenceRepresentation.PngImage,
                    imageStore);
            }

            throw new NotSupportedException("E57 image representation is not supported.");
        }

        /// <summary>
        /// JPEG wins when both arrays hold data, and PNG is used only when the JPEG array is null
        /// or empty. The same Guid serves as the store key and as the returned FileId, which links
        /// the asset to its bytes. If neither array has data, it throws and adds nothing to the
        /// store.
        /// </summary>
        private static PanoramaImage CreateImage(
            byte[] jpegBytes,
            byte[] pngBytes,
            ImageStore imageStore)
        {
            Guid fileId = Guid.NewGuid();

            if (jpegBytes != null && jpegBytes.Length > 0)
            {
                // A Guid string contains no dot, so ChangeExtension simply appends the extension,
                // giving "<guid>.jpeg".
                string fileName = Pri.LongPath.Path.ChangeExtension(
                    fileId.ToString(),
                    ".jpeg");

                imageStore.Add(
                    fileId,
                    fileName,
                    jpegBytes);

                return new PanoramaImage
                {
                    Format = PanoramaImageFormat.Jpeg,
                    FileId = fileId
                };
            }

            if (pngBytes != null && pngBytes.Length > 0)
            {
                string fileName = Pri.LongPath.Path.ChangeExtension(
                    fileId.ToString(),
                    ".png");

                imageStore.Add(
                    fileId,
                    fileName,
                    pngBytes);

                return new PanoramaImage
                {
                    Format = PanoramaImageFormat.Png,
                    FileId = fileId
                };
            }

            throw new InvalidOperationException("E57 image does not contain JPEG or PNG data.");
        }

        /// <summary>
        /// Normalizes empty and whitespace-only strings to null so that optional metadata is either
        /// meaningful or absent.
        /// </summary>
        private static string NullIfWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }
}
