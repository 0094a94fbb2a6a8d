/*
 * Turns stored markup attribute bytes into DocumentMarkup arrays by delegating to an inner
 * IDocumentMarkupsSerializer, which must not be null.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.ComponentModel.Composition;
    using SDK.DocumentAnnotations;

    [Export(typeof(IDocumentMarkupsSerializer))]
    class DocumentMarkupsSerializer : IDocumentMarkupsSerializer
    {
        private readonly IDocumentMarkupsSerializer _serializer;

        public DocumentMarkupsSerializer(IDocumentMarkupsSerializer serializer)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public DocumentMarkup[] DeserializeMarkups(byte[] markupsAttrValue)
        {
            // The byte input and the array result pass through unchanged, whatever the inner
            // serializer does with them.
            return _serializer.DeserializeMarkups(markupsAttrValue);
        }
    }
}
