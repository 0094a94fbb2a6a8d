/*
 * Wraps another FormatterDispatch and forwards every operation to it unchanged. If the wrapped
 * call throws, the exception is swallowed and the same op is completed with the IoError status and
 * empty or zero outputs, so Pfm receives a failure result instead of an exception. The wrapper
 * holds no state of its own besides the wrapped instance, and every method has the same
 * try/forward/catch shape.
 */
#pragma warning disable 1591

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    using System;
    using static global::Pfm;

    /// <summary>
    /// Декоратор для перехвата ошибок Pfm.
    /// Сделан на случай, если в дебажном режиме:
    /// Visual Studio -> Debug -> Exceptions -> CLR Exceptions -> Break When Thrown.
    /// В этом случае Pfm в случае ошибки прямо в момент ее возникновения выбросит исключение, которое
    /// будет перехвачено отладчиком до момента, как его код перехватит исключение>Pfm.NativeErrorException.
    /// </summary>
    public class PfmFormatterOpsExceptionHandler : FormatterDispatch
    {
        /// <summary>
        /// Status code passed as the first argument of each Complete call made after a caught
        /// exception.
        /// </summary>
        private const int IoError = 7;

        /// <summary>
        /// The real dispatcher that does the work. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly FormatterDispatch _instance;

        /// <summary>
        /// The instance is not checked for null, so a null here only fails on the first forwarded
        /// call, and that call is then completed with IoError.
        /// </summary>
        public PfmFormatterOpsExceptionHandler(FormatterDispatch instance)
        {
            this._instance = instance;
        }

        public void Open(MarshallerOpenOp op)
        {
            try
            {
                this._instance.Open(op);
            }
            catch (Exception)
            {
                // Every output of a failed Open is left empty: flags false, references null and
                // sizes 0.
                op.Complete(IoError, false, null, 0L, null, 0, null, 0, null);
            }
        }

        public void Replace(MarshallerReplaceOp op)
        {
            try
            {
                this._instance.Replace(op);
            }
            catch (Exception)
            {
                // Both result objects are null because no replacement was produced.
                op.Complete(IoError, null, null);
            }
        }

        public void Move(MarshallerMoveOp op)
        {
            try
            {
                this._instance.Move(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, false, null, 0L, null, 0, null, 0, null);
            }
        }

        public void MoveReplace(MarshallerMoveReplaceOp op)
        {
            try
            {
                this._instance.MoveReplace(op);
            }
            catch (Exception)
            {
                // MoveReplace, Delete, Close, SetSize and ListEnd complete with the status alone
                // because their Complete takes no result data.
                op.Complete(IoError);
            }
        }

        public void Delete(MarshallerDeleteOp op)
        {
            try
            {
                this._instance.Delete(op);
            }
            catch (Exception)
            {
                op.Complete(IoError);
            }
        }

        public void Close(MarshallerCloseOp op)
        {
            try
            {
                this._instance.Close(op);
            }
            catch (Exception)
            {
                op.Complete(IoError);
            }
        }

        public void FlushFile(MarshallerFlushFileOp op)
        {
            try
            {
                this._instance.FlushFile(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, null, null);
            }
        }

        public void List(MarshallerListOp op)
        {
            try
            {
                this._instance.List(op);
            }
            catch (Exception)
            {
                // The false flag is the only result reported for a failed listing.
                op.Complete(IoError, false);
            }
        }

        public void ListEnd(MarshallerListEndOp op)
        {
            try
            {
                this._instance.ListEnd(op);
            }
            catch (Exception)
            {
                op.Complete(IoError);
            }
        }

        public void Read(MarshallerReadOp op)
        {
            try
            {
                this._instance.Read(op);
            }
            catch (Exception)
            {
                // Reports zero bytes transferred. Write below does the same.
                op.Complete(IoError, 0);
            }
        }

        public void Write(MarshallerWriteOp op)
        {
            try
            {
                this._instance.Write(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, 0);
            }
        }

        public void SetSize(MarshallerSetSizeOp op)
        {
            try
            {
                this._instance.SetSize(op);
            }
            catch (Exception)
            {
                op.Complete(IoError);
            }
        }

        public void Capacity(MarshallerCapacityOp op)
        {
            try
            {
                this._instance.Capacity(op);
            }
            catch (Exception)
            {
                // Both capacity values are reported as zero on failure.
                op.Complete(IoError, 0L, 0L);
            }
        }

        public void FlushMedia(MarshallerFlushMediaOp op)
        {
            try
            {
                this._instance.FlushMedia(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, 0);
            }
        }

        public void Control(MarshallerControlOp op)
        {
            try
            {
                this._instance.Control(op);
            }
            catch (Exception)
            {
                // FlushMedia and Control report a zero result value on failure.
                op.Complete(IoError, 0);
            }
        }

        public void MediaInfo(MarshallerMediaInfoOp op)
        {
            try
            {
                this._instance.MediaInfo(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, null, null);
            }
        }

        public void Access(MarshallerAccessOp op)
        {
            try
            {
                this._instance.Access(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, null, null);
            }
        }

        public void ReadXattr(MarshallerReadXattrOp op)
        {
            try
            {
                this._instance.ReadXattr(op);
            }
            catch (Exception)
            {
                // Both numeric xattr results are zero on failure.
                op.Complete(IoError, 0, 0);
            }
        }

        public void WriteXattr(MarshallerWriteXattrOp op)
        {
            try
            {
                this._instance.WriteXattr(op);
            }
            catch (Exception)
            {
                op.Complete(IoError, 0);
            }
        }
    }
}
