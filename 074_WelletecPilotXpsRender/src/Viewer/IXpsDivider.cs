/*
 * Declares splitting a document in a given RenderMode, with an optional Task callback, a
 * DivideCompleted event, an IsDivided flag, Clear, and creation of an empty XPS.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IXpsDivider
    {
        bool IsDivided { get; }
        void DivideProcess(RenderMode renderMode, Action<Task> loadingCallback = null);
        event EventHandler<DivisionCompletedEventArgs> DivideCompleted;
        void Clear();
        void CreateEmptyXps(Action<Task> loadingCallback = null);
    }
}
