/*
 * Adapts an IDisposable to IAsyncDisposable by disposing it synchronously and returning an already
 * completed task.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Utils;

internal class AsyncDisposable : IAsyncDisposable
{
    private readonly IDisposable _disposable;

    public AsyncDisposable(IDisposable disposable)
    {
        _disposable = disposable;
    }

    public ValueTask DisposeAsync()
    {
        _disposable.Dispose(); 
        return ValueTask.CompletedTask;
    }
}
