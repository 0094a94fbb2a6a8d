/*
 * Builds an AmazonS3Client for an S3-compatible endpoint from a service URL and a key pair. It
 * picks path-style or virtual-hosted addressing and computes or validates checksums only when an
 * operation requires them.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Welletec.Pilot.Server.FileArchives
{
    internal class S3ClientFactory
    {
        public static AmazonS3Client GetS3Client(string url, string accessKeyId, string secretAccessKey, string region, bool isVirtualHosted)
        {
            var config = new AmazonS3Config 
            { 
                ServiceURL = url, 
                ForcePathStyle = !isVirtualHosted,
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
                ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
            };
            // A blank or whitespace region leaves AuthenticationRegion at its configuration
            // default.
            if (!string.IsNullOrWhiteSpace(region))
                config.AuthenticationRegion = region;
            return new AmazonS3Client(accessKeyId, secretAccessKey, config);
        }
    }
}
