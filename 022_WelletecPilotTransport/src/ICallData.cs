using System.IO;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// A serialized call message: the header frame followed by the parameter frames.
    /// </summary>
    public interface ICallData
    {
        Stream GetStream();

        byte[] GetBytes();
    }
}
