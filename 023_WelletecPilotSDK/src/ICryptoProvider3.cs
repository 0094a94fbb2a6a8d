using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.Signature;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Signs a stream and fills in the result it is given.
    /// </summary>
    public interface ICryptoProvider3
    {
        Task SignAsync(Stream stream, ICertificate cert, ISigningResult result);
    }
}
