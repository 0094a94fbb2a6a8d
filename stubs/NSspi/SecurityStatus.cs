// Stand-in for NSspi.SecurityStatus (the NSspi wrapper over Windows SSPI, not served by any
// registry). The values are the SSPI status codes the wrapper reports.
namespace NSspi
{
    public enum SecurityStatus : uint
    {
        OK = 0x00000000,
        ContinueNeeded = 0x00090312,
        CompleteNeeded = 0x00090313,
        CompleteAndContinue = 0x00090314,
        Unsupported = 0x80090302,
        InternalError = 0x80090304,
        PackageNotFound = 0x80090305,
        InvalidToken = 0x80090308,
        LogonDenied = 0x8009030C,
        NoCredentials = 0x8009030E
    }
}
