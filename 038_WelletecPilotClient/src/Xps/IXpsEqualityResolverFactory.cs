/*
 * Declares the contract for comparing two XPS streams part by part (page content, digital
 * signatures, signature definitions, annotations and annotation messages), plus a factory that
 * builds such comparers and gets a modifier from a projections repository. Callers run Compare
 * first, then read the flags and the lists of items found in the source.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Annotations;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Xps
{
    public interface IXpsEqualityResolver
    {
        void Compare();

        bool SameFile { get; }

        bool NewVersion { get; }

        bool SameXpsContent { get; set; }

        bool SameAnnotations { get; set; }

        bool SameAnnotationMessages { get; set; }

        bool SameSignatures { get; set; }

        bool SameSignatureDefinitions { get; set; }

        bool HasSignatures { get; }

        /// <summary>
        /// Annotations present in the source but not in the destination.
        /// </summary>
        IList<Annotation> NewAnnotations { get; }

        IList<DAnnotationMessage> NewAnnotationMessages { get; }

        IList<XpsSignatureDefinition> NewSignatureDefinitions { get; }
    }
    public interface IXpsEqualityResolverFactory
    {
        IXpsEqualityResolver GetXpsEqualityResolver(Stream xpsStreamSource, Stream xpsStreamDest);

        IModifier GetModifier(IProjectionsRepository repository);
    }

}
