using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.RealView;
using Welletec.Pilot.BimViewer.Viewer.RealView.Browser;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The viewer's photo browser (041): a photo's GPS position and heading placed in the model
    /// against the geo reference of the model part chosen as the source.
    /// </summary>
    public class RealViewPhotoPositionTests
    {
        [Fact]
        public void A_photo_is_placed_by_its_offset_from_the_reference_point_turned_by_the_models_true_north()
        {
            // 0.001 degree of latitude is 111.32 m on the reference sphere.
            var photo = new PhotoMetadata { Latitude = 55.001, Longitude = 37, Altitude = 103, Yaw = 90, Pitch = 10 };
            var origin = new GeoData { Latitude = 55, Longitude = 37, Altitude = 100, OriginOffsetX = 10, OriginOffsetY = 20, OriginOffsetZ = 1 };

            var position = PhotoPosition.Create(photo, origin);
            Assert.Equal(10, position.X, 3);
            Assert.Equal(20 + 111.319, position.Y, 2);
            Assert.Equal(4, position.Z, 6);
            Assert.Equal(Math.PI / 2, position.Yaw, 6);
            Assert.Equal(10 * Math.PI / 180, position.Pitch, 6);

            // North along the model's +X: the photo north of the reference lies along +X, facing east (-Y).
            origin.TrueNorthX = 1;
            origin.TrueNorthY = 0;
            position = PhotoPosition.Create(photo, origin);
            Assert.Equal(10 + 111.319, position.X, 2);
            Assert.Equal(20, position.Y, 3);
            Assert.Equal(Math.PI, position.Yaw, 6);

            // No position without a full reference.
            Assert.Null(PhotoPosition.Create(photo, new GeoData { Latitude = 55 }));
        }
    }
}
