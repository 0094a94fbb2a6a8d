using Amazon.S3;
using Amazon.S3.Util;

namespace Welletec.Pilot.Server.FileArchives;

internal class S3ClientFactory
{
    /// <summary>
    /// Builds a client for one endpoint and key pair. The caller owns the returned client and
    /// disposes it.
    /// </summary>
    public static AmazonS3Client GetS3Client(string url,
                                                string accessKeyId,
                                                string secretAccessKey,
                                                string region, 
                                                bool isVirtualHosted) // used for all methods
    {
        // Path-style addressing is used unless the archive is virtual-hosted. Checksums are
        // computed and validated only when an operation requires them.
        var config = new AmazonS3Config
        {
            ServiceURL = url,
            // It says, that access to remote provider MINIO or OTHERS occurs on PathStyle and virtual is not valid
            // LINK: https://docs.aws.amazon.com/sdk-for-net/v4/developer-guide/s3-apis-intro.html
            // LINK: https://forum.minio.io/t/c-client-set-endpoint-to-remote-minio-server-always-wants-to-access-local-minio-server/896
            ForcePathStyle = !isVirtualHosted, 
            RequestChecksumCalculation = Amazon.Runtime.RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = Amazon.Runtime.ResponseChecksumValidation.WHEN_REQUIRED
        };

        // A blank region leaves the SDK's own region handling in place.
        if (!string.IsNullOrWhiteSpace(region))
            config.AuthenticationRegion = region;

        return new AmazonS3Client(accessKeyId,
            secretAccessKey,
            config);
    }
}
