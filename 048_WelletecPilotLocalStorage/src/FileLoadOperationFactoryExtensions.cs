/*
 * Turns a callback-based file load operation into an awaitable task. The handler is attached
 * before Start, so a completion raised during Start is still caught; the task faults with the
 * reported error, or yields the operation's stream.
 */
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public static class FileLoadOperationFactoryExtensions
    {
        public static Task<Stream> LoadFileAsync(this IFileLoadOperationFactory factory, INFile file)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // Completed handler.
            var tcs = new TaskCompletionSource<Stream>(TaskCreationOptions.RunContinuationsAsynchronously);
            var operation = factory.Create(file);
            operation.Completed += (o, e) =>
            {
                if (e.Error != null)
                    tcs.SetException(e.Error);
                else
                    tcs.SetResult(e.GetStream());
            };
            operation.Start();

            return tcs.Task;
        }
    }
}
