namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    /// <summary>
    /// Pool of reusable read commands, created lazily up to five; every read helper returns the
    /// command to the pool even when the reader throws.
    /// </summary>
    public class ReadCommandPool<T> : Common.Pool<T> where T : class, IDisposable
    {
        private const int DEFAULT_POOL_SIZE = 5;

        public ReadCommandPool(Func<Common.Pool<T>, T> factory)
            : base(DEFAULT_POOL_SIZE, factory, Common.LoadingMode.Lazy, Common.AccessMode.ModifyFree)
        {
        }

        public TResult ReadStruct<TResult>(Func<T, TResult> reader)
            where TResult : struct
        {
            // Each helper acquires and releases around one call only, so the reader must not keep
            // the command or a lazily evaluated result that still uses it.
            var readCommand = Acquire();
            try
            {
                return reader(readCommand);
            }
            finally
            {
                Release(readCommand);
            }
        }

        public TResult ReadDto<TResult>(Func<T, TResult> reader) where TResult : DataClasses.IProvideDto<TResult>
        {
            var readCommand = Acquire();
            try
            {
                return reader(readCommand);
            }
            finally
            {
                Release(readCommand);
            }
        }

        public TResult Read<TResult>(Func<T, TResult> reader)
        {
            var readCommand = Acquire();
            try
            {
                return reader(readCommand);
            }
            finally
            {
                Release(readCommand);
            }
        }

        public IReadOnlyList<TElement> ReadList<TElement>(Func<T, IReadOnlyList<TElement>?> reader)
        {
            var readCommand = Acquire();
            try
            {
                // The reader may return null even though the declared result is non-nullable; that
                // null is passed on unchanged.
                return reader(readCommand);
            }
            finally
            {
                Release(readCommand);
            }
        }

        public IDictionary<TKey, TValue> ReadDictionary<TKey, TValue>(Func<T, IDictionary<TKey, TValue>> reader) where TKey : notnull
        {
            var readCommand = Acquire();
            try
            {
                return reader(readCommand);
            }
            finally
            {
                Release(readCommand);
            }
        }
    }
}
