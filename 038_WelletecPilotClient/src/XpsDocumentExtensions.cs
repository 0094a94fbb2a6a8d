/*
 * Extension helpers that load a repository object as an actual DocumentObject and query a
 * document's files for injectable, XPS and signature files. They also build a version of an object
 * whose current snapshot holds a given file list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Extensions;

namespace Welletec.Pilot.Client
{
    public static class XpsDocumentExtensions
    {
        public static IDocumentObject GetDocumentObject(this IModifierBackend backend, Guid id)
        {
            var dObject = backend.GetObject(id);
            var type = backend.GetType(dObject.TypeId);
            return new DocumentObject(dObject, type, true);
        }

        public static IEnumerable<INFile> GetInjectableFiles(this IDocumentObject document)
        {
            return document.Files.Where(f => f.Name.IsInjectingFile());
        }

        public static INFile GetXpsFile(this IDocumentObject document)
        {
            return document.Files.GetXpsFile();
        }

        public static bool IsSigned(this IDocumentObject document)
        {
            // A document counts as signed when any signature request has at least one sign, or
            // when a signature file exists with no request at all.
            return document.Files.Any(f => f.SignatureRequests.Any(s => s.Signs.Any())) || document.Files.Any(FileExtensionHelper.IsSignatureWithoutRequestFile);
        }

        public static bool HasSignatureRequests(this IDocumentObject document)
        {
            // Unlike IsSigned, an unsigned request is enough here.
            return document.Files.Any(x => x.SignatureRequests.Any());
        }

        public static IReadOnlyList<INFile> GetAnyDigitalSignatureFiles(this IDocumentObject document)
        {
            // Each check receives the whole file list, not only the file being tested.
            return document.Files.Where(x => FileExtensionHelper.IsAnyDigitalSignatureFile(x, document.Files)).ToList();
        }

        public static IObject GetVersion(this IObject obj, IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IEnumerable<DFile> files)
        {
            // The snapshot edits below are made on the result of Clone, and the new PObject keeps
            // obj's Id.
            var dObject = obj.Source.Clone();
                    
            dObject.ActualFileSnapshot.Files.Clear();
            dObject.ActualFileSnapshot.Files.AddRange(files);
                    
            var result = new PObject(obj.Id, repository, dispatcher);
            result.Init(dObject, true);
            return result;
        }
    }
}
