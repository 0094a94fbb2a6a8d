/*
 * Pairs a license file name with its raw bytes; the constructor rejects null for either, though
 * empty values pass.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class LicenseFile
    {
        public LicenseFile(string name, byte[] data)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public string Name { get; }

        public byte[] Data { get; }
    }
}
