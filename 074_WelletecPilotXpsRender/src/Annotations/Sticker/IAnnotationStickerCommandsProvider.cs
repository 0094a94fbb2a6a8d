/*
 * Supplies a sticker with its annotation Guid, a command helper and a delete command.
 */
using System;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker
{
    public interface IAnnotationStickerCommandsProvider
    {
        Guid AnnotationId { get; }
        AnnotationCommandsHelper CommandsHelper { get; }
        ICommand DeleteAnnotationCommand { get; }
    }
}
