/*
 * Wraps an IVirtualDrive so that each of its operations is handed to a prioritized queue rather
 * than called directly. Every public method builds a closure over its operation object and passes
 * it through RunAction, which submits it to the queue at one fixed priority. Because the class
 * implements both IVirtualDrive and FormatterDispatch, it can be used anywhere the wrapped logic
 * would be.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using static Pfm;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    internal class VirtualDriveThread : IVirtualDrive, FormatterDispatch
    {
        private readonly IPrioritizedQueue _queue;
        private readonly IVirtualDrive _logic;

        /// <summary>
        /// Neither argument is checked, so a null queue or null logic fails only when the first
        /// operation runs.
        /// </summary>
        public VirtualDriveThread(IVirtualDrive logic, IPrioritizedQueue queue)
        {
            _queue = queue;
            _logic = logic;
        }

        public void Open(MarshallerOpenOp op)
        {
            // The closure captures the operation object itself. Whether the caller waits for the
            // inner call, and how its exceptions surface, depends on the queue's Invoke.
            RunAction(() => _logic.Open(op));
        }

        public void Replace(MarshallerReplaceOp op)
        {
            RunAction(() => _logic.Replace(op));
        }

        public void Move(MarshallerMoveOp op)
        {
            RunAction(() => _logic.Move(op));
        }

        public void MoveReplace(MarshallerMoveReplaceOp op)
        {
            RunAction(() => _logic.MoveReplace(op));
        }

        public void Delete(MarshallerDeleteOp op)
        {
            RunAction(() => _logic.Delete(op));
        }

        public void Close(MarshallerCloseOp op)
        {
            RunAction(() => _logic.Close(op));
        }

        public void FlushFile(MarshallerFlushFileOp op)
        {
            RunAction(() => _logic.FlushFile(op));
        }

        public void List(MarshallerListOp op)
        {
            RunAction(() => _logic.List(op));
        }

        public void ListEnd(MarshallerListEndOp op)
        {
            RunAction(() => _logic.ListEnd(op));
        }

        public void Read(MarshallerReadOp op)
        {
            RunAction(() => _logic.Read(op));
        }

        public void Write(MarshallerWriteOp op)
        {
            RunAction(() => _logic.Write(op));
        }

        public void SetSize(MarshallerSetSizeOp op)
        {
            RunAction(() => _logic.SetSize(op));
        }

        public void Capacity(MarshallerCapacityOp op)
        {
            RunAction(() => _logic.Capacity(op));
        }

        public void FlushMedia(MarshallerFlushMediaOp op)
        {
            RunAction(() => _logic.FlushMedia(op));
        }

        public void Control(MarshallerControlOp op)
        {
            RunAction(() => _logic.Control(op));
        }

        public void MediaInfo(MarshallerMediaInfoOp op)
        {
            RunAction(() => _logic.MediaInfo(op));
        }

        public void Access(MarshallerAccessOp op)
        {
            RunAction(() => _logic.Access(op));
        }

        public void ReadXattr(MarshallerReadXattrOp op)
        {
            RunAction(() => _logic.ReadXattr(op));
        }

        public void WriteXattr(MarshallerWriteXattrOp op)
        {
            RunAction(() => _logic.WriteXattr(op));
        }

        /// <summary>
        /// All operations pass through this one method. Every operation gets the same priority, 3,
        /// so none is ranked above another here, and changing this value changes it for all of
        /// them.
        /// </summary>
        private void RunAction(Action action)
        {
            _queue.Invoke(action, 3);
        }
    }
}
