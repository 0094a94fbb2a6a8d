/*
 * Forwards every PFM formatter operation to a wrapped IVirtualDrive by posting the call onto an
 * IPrioritizedQueue at the highest priority. It implements both IVirtualDrive and
 * FormatterDispatch, so it can stand in for the drive it wraps, for example as the drive handed to
 * PfmMounter.Mount, which wraps it further before serving.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem.Pismo;
using Welletec.Pilot.ProjectionsRepository;
using static Pfm;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal class VirtualDriveThread : IVirtualDrive, FormatterDispatch
    {
        /// <summary>
        /// Every operation goes through this queue. When and on which thread the logic runs is
        /// decided by the queue's Invoke.
        /// </summary>
        private readonly IPrioritizedQueue _queue;
        /// <summary>
        /// The drive that actually handles the operations. Each method passes its op object to the
        /// matching method here unchanged.
        /// </summary>
        private readonly IVirtualDrive _logic;

        public VirtualDriveThread(IVirtualDrive logic, IPrioritizedQueue queue)
        {
            _queue = queue;
            _logic = logic;
        }

        /// <summary>
        /// Each operation method follows the same pattern: it captures op in a lambda and hands it
        /// to RunAction, without inspecting the op.
        /// </summary>
        public void Open(MarshallerOpenOp op)
        {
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
        /// Operations all use QueuePriority.Highest, so they are not ordered relative to one
        /// another by priority but only by how the queue orders equal-priority items.
        /// </summary>
        private void RunAction(Action action)
        {
            _queue.Invoke(action, QueuePriority.Highest);
        }
    }
}
