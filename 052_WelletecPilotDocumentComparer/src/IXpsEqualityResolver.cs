using System.Collections.Generic;
using System.IO;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Compares an XPS file with the one it would replace (XpsEqualityResolver): whether the content
    /// changed and which signatures and signature requests the new file adds. The project import
    /// asks it before it makes a new version of a document.
    /// </summary>
    public interface IXpsEqualityResolver
    {
        /// <summary>
        /// Compares the two files; the members below hold the result of the last call.
        /// </summary>
        void Compare(Stream xpsStreamSource, Stream xpsStreamDest);

        bool NewVersion { get; }

        bool SameFile { get; }

        bool HasSignatures { get; }

        bool SameAnnotations { get; }

        bool SameSignatureDefinitions { get; }

        IList<DigitalSignature> NewSignatures { get; }

        IList<XpsSignatureDefinition> NewSignatureDefinitions { get; }
    }
}
