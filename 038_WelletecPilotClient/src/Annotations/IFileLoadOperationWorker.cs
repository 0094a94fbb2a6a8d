/*
 * Declares two loaders that each take a load operation, a file descriptor and a cancellation token
 * source, and return an INFile paired with either an Annotation or a DAnnotationMessage.
 */
using System.Threading;
using System.Windows.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Annotations
{
    public interface IFileLoadOperationWorker
    {
        System.Tuple<INFile, Annotation> LoadAnnotation(IFileLoadOperation operation, INFile annotationFileInfo, CancellationTokenSource cancellationTokenSource);
        System.Tuple<INFile, DAnnotationMessage> LoadChat(IFileLoadOperation operation, INFile messageFileInfo, CancellationTokenSource cancellationTokenSource);
    }
}
