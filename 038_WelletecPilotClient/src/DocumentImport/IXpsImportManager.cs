/*
 * Two overloads process an imported XPS document. One writes through an object change builder,
 * file storage, repository and modifier. The other works from a modifier, object id, context and
 * loaded objects manager, and returns a Guid. Both take a signed flag and barcode label content.
 */
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using System;

namespace Welletec.Pilot.Client.DocumentImport
{
    public interface IXpsImportManager
    {
        void Process(IDocumentInfo documentInfo, IObjectChangeBuilder builder, IFileStorage fileStorage, bool isSigned, BarcodeLabelContent barcodeLabelContent, IProjectionsRepository repository, IModifier modifier);
        Guid Process(IDocumentInfo documentInfo, IModifier modifier, Guid objectId, IContext context, bool isSigned, BarcodeLabelContent barcodeLabelContent, ILoadedObjectsManager loadedObjectsManager);
    }
}
