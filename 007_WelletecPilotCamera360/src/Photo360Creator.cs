/*
 * Places a 360-photo point on a plan document at a clicked position and stores it as a remark
 * object. If a photo is attached, its bytes are read once. Its compass heading is taken from the
 * embedded GPano XMP text, and its capture date from the bitmap metadata. The remark's state
 * attribute is set to the captured or required user state, when those states exist. The annotation
 * is then selected through the adorner listener, and all changes are applied.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.SDK;
using log4net;
using ILog = log4net.ILog;

namespace Welletec.Pilot.Camera360
{
    public class Photo360Creator
    {
        private readonly ICameraRemarksModifier _modifier;
        private readonly IAdornerListener _adornerListener;
        private readonly IPanoramaOpener _panoramaOpener;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Photo360Creator));
        private readonly IPerson _currentPerson;
        private readonly IType _docPhoto360PointType;
        public Guid _captureCompletedStateId = Guid.Empty;
        /// <summary>
        /// Both state ids stay Guid.Empty when the repository has no user state with the matching
        /// name, and CreateAnnotation then skips setting the state attribute.
        /// </summary>
        public Guid _captureRequiredStateId = Guid.Empty;

        public Photo360Creator(IObjectsRepository repository, ICameraRemarksModifier modifier, IAdornerListener adornerListener, IPanoramaOpener panoramaOpener)
        {
            _modifier = modifier;
            _adornerListener = adornerListener;
            _panoramaOpener = panoramaOpener;
            _currentPerson = repository.GetCurrentPerson();
            _captureCompletedStateId =
                repository.GetUserStates().FirstOrDefault(x => x.Name == "captureCompleted")?.Id ?? _captureCompletedStateId;

            _captureRequiredStateId =
                repository.GetUserStates().FirstOrDefault(x => x.Name == "captureRequired")?.Id ?? _captureRequiredStateId;

            _docPhoto360PointType = repository.GetType("doc_photo360");
        }

        /// <summary>
        /// With createEmpty true, no dialog is shown and the point is created without a file.
        /// Otherwise, cancelling the dialog returns before anything is created.
        /// </summary>
        public async Task CreateAnnotation(IDataObject document, XpsRenderClickPointContext context, bool createEmpty = false)
        {
            string path = string.Empty;
            if (!createEmpty)
            {
                path = _panoramaOpener.OpenPanorama();
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
            }
            byte[] fileBytes = null;
            var lastAccess = new DateTime();
            var lastWrite = new DateTime();
            double azimuth = 0;
            DateTime date = new DateTime();

            // Any failure while reading the file or parsing its heading or date is logged, and
            // fileBytes is reset to null. The point is still created, but it has no file and gets
            // the required state.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    lastAccess = File.GetLastAccessTime(path);
                    lastWrite = File.GetLastWriteTime(path);
                    fileBytes = File.ReadAllBytes(path);
                    // ExtractCompass reads this stream to its end, and ExtractDate seeks back to
                    // the start itself, so both can share one stream.
                    using (var stream = new MemoryStream(fileBytes))
                    {
                        azimuth = ExtractCompass(stream);
                        date = ExtractDate(stream);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to read photo " + path, e);
                    fileBytes = null;
                }
            }

            // The annotation version is the document's current file snapshot time. This is why
            // callers reload the document after each creation.
            var annotation = AnnotationCreator.CreateXpsAnnotationContainer(Guid.NewGuid(), _docPhoto360PointType.Id, "Photo360", _currentPerson, document.ActualFileSnapshot.Created);
            annotation.PositionX = context.ClickPoint.X;
            annotation.PositionY = context.ClickPoint.Y;
            annotation.PageNumber = context.PageNumber;
            var remark = await _modifier.CreateRemark(document, "doc_remarksFolder", _docPhoto360PointType, annotation);

            if (fileBytes != null)
            {
                remark.SetAttribute("azimuth", azimuth);
                // A fresh stream is needed because the one used for extraction was disposed by its
                // using block.
                var stream = new MemoryStream(fileBytes);
                remark.AddFile(Path.GetFileName(path), stream, date, lastAccess, lastWrite);
                if (!_captureCompletedStateId.Equals(Guid.Empty))
                {
                    remark.SetAttribute("photo360_state", _captureCompletedStateId);
                }
            }
            else if (!_captureRequiredStateId.Equals(Guid.Empty))
            {
                remark.SetAttribute("photo360_state", _captureRequiredStateId);
            }

            // Selection is requested before Apply, so the listener receives the id of an
            // annotation that is not yet committed.
            _adornerListener.OnDeferredSelected(annotation.AnnotationId);
            _modifier.Apply();
        }

        /// <summary>
        /// Scans the whole file as UTF-8 text for the first heading start tag and the first end
        /// tag. It returns 0 if either tag is absent.
        /// </summary>
        public static double ExtractCompass(Stream imageFileStream)
        {
            imageFileStream.Seek(0, SeekOrigin.Begin);
            byte[] imageFileContent;
            using (MemoryStream ms = new MemoryStream())
            {
                imageFileStream.CopyTo(ms);
                imageFileContent = ms.ToArray();
            }

            var imageFileText = Encoding.UTF8.GetString(imageFileContent);
            const string headingKeyStart = "<GPano:PoseHeadingDegrees>";
            const string headingKeyEnd = "</GPano:PoseHeadingDegrees>";
            var headingStart = imageFileText.IndexOf(headingKeyStart, StringComparison.Ordinal);
            var headingEnd = imageFileText.IndexOf(headingKeyEnd, StringComparison.Ordinal);
            if (headingStart == -1 || headingEnd == -1)
            {
                return 0;
            }
            // The length works out to the text between the tags: a start tag at 100 and an end tag
            // at 130 give 130 - 100 - 27 + 1 = 4 characters, beginning at 126.
            var headingKeyStartWithoutTrailingNumber = imageFileText.Substring(headingStart + headingKeyStart.Length,
                headingEnd - headingStart - headingKeyEnd.Length + 1);
            // Parsing uses the invariant culture, so "90.5" is read with a dot whatever the user's
            // locale; text that is not a number throws.
            return double.Parse(headingKeyStartWithoutTrailingNumber, CultureInfo.InvariantCulture);
        }

        public static DateTime ExtractDate(Stream imageFileStream)
        {

            imageFileStream.Seek(0, SeekOrigin.Begin);

            // The current time is the fallback when there is no metadata or no DateTaken value.
            DateTime result = DateTime.Now;

            var decoder = BitmapDecoder.Create(imageFileStream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
            var metadata = decoder.Frames[0].Metadata;
            // Convert string representation of date to DateTime
            if (metadata != null)
            {
                var metaClone = metadata.Clone() as BitmapMetadata;
                // Convert.ToDateTime returns DateTime.MinValue for a null string, so a missing
                // DateTaken keeps the fallback.
                var date = Convert.ToDateTime(metaClone.DateTaken);
                if (date != DateTime.MinValue)
                {
                    result = date;
                }
            }

            return result;
        }
    }
}
