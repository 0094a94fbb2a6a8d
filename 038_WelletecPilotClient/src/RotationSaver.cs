/*
 * Writes the rotated document back to the selected object, replacing its displayed file through
 * one repository modifier that is committed at the end.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client
{
    public class RotationSaver : IRotationSaver
    {
        private readonly IContext _ctx;
        private readonly IObject _selectedObject;

        public RotationSaver(IContext ctx, IObject selectedObject)
        {
            _ctx = ctx;
            _selectedObject = selectedObject;
        }

        public void SaveRotation(DocumentContext context)
        {
            var modifier = _ctx.GetRepository().NewModifier();
            var modifyBuilder = modifier.EditObject(_selectedObject.Id);
            var stream = context.ModifyStream(DocumentUsageArea.Original);
            // Signatures and their definitions are stripped from the modified stream before it is
            // copied for upload.
            XpsSignatureHelper.RemoveSignaturesAndDefinitions(stream);
            var streamToSend = stream.CreateMemoryStream();
            var dFile = DocumentExplorerViewModel.GetDisplayedFile(_selectedObject.ActualFileSnapshot.Files);
            // The replacement keeps the displayed file's name and its created, accessed and
            // modified times; the factory returns the same memory stream on every call.
            var info = new DocumentInfo(dFile.Name, () => streamToSend, dFile.Created, dFile.Accessed, dFile.Modified);
            var fileStorage = _ctx.GetFileStorage();
            modifyBuilder.AddOrReplaceFile(info, dFile.Name, fileStorage);
            modifier.Apply();
        }
    }
}
