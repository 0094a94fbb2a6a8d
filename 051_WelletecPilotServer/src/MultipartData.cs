/*
 * Holds the state of one Amazon S3 multipart upload as its parts are sent.
 */
using Amazon.S3.Model;

namespace Welletec.Pilot.Server
{
    public class MultipartData
    {
        /// <summary>
        /// Starts at 1 because S3 part numbers begin at 1.
        /// </summary>
        public int Counter { get; set; } = 1;
        public string UploadId { get; set; }
        public string KeyName { get; set; }
        public long BytePosition { get; set; }
        public System.Collections.Generic.List<PartETag> PartETags = new System.Collections.Generic.List<PartETag>();
    }
}
