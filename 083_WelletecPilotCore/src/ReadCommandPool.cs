/*
 * Lends a pooled command object to a caller-supplied reader delegate and takes it back afterwards.
 * Each Read method acquires one command from the base pool, runs the reader with it and releases
 * it in a finally block. The command therefore returns to the pool even when the reader throws.
 * The async variants keep the command checked out until the reader's task has completed, not
 * merely until it has started. The generic constraints only limit which result types each overload
 * accepts; the lending steps are the same in every method.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class ReadCommandPool<T> : DefaultObjectPool<T> where T : class, IDisposable
    {
        private const int DEFAULT_POOL_SIZE = 5;
        /// <summary>
        /// Passes the pool size of 5 to the base constructor, together with the factory that
        /// creates new commands.
        /// </summary>
        public ReadCommandPool(Func<T> factory) : base(factory, DEFAULT_POOL_SIZE) { }

        public TResult ReadStruct<TResult>(Func<T, TResult> reader) where TResult : struct
        {
            var command = Acquire();
            try
            {
                // The command is released as soon as this returns, so the reader must not return
                // anything that still uses the command afterwards.
                return reader(command);
            }
            finally
            {
                Release(command);
            }
        }   

        public TResult ReadDto<TResult>(Func<T, TResult> reader) where TResult : IProvideDto<TResult>
        {
            var command = Acquire();
            try
            {
                return reader(command);
            }
            finally
            {
                Release(command);
            }
        }
        public IReadOnlyList<TElement> ReadList<TElement>(Func<T, IReadOnlyList<TElement>> reader)
        {
            var command = Acquire();
            try
            {
                return reader(command);
            }
            finally
            {
                Release(command);
            }
        }

        public async Task<TResult> ReadStructAsync<TResult>(Func<T, Task<TResult>> reader) where TResult : struct
        {
            var command = Acquire();
            try
            {
                // Awaiting here, instead of returning the task directly, delays the Release in the
                // finally block until the read has finished.
                return await reader(command);
            }
            finally
            {
                Release(command);
            }
        }
        public async Task<TResult> ReadAsync<TResult>(Func<T, Task<TResult>> reader)
        {
            var command = Acquire();
            try
            {
                return await reader(command);
            }
            finally
            {
                Release(command);
            }
        }

        public async Task<TResult> ReadDtoAsync<TResult>(Func<T, Task<TResult>> reader) where TResult : IProvideDto<TResult>
        {
            var command = Acquire();
            try
            {
                return await reader(command);
            }
            finally
            {
                Release(command);
            }
        }

        public async Task<List<TElement>> ReadListAsync<TElement>(Func<T, Task<List<TElement>>> reader)
        {
            var command = Acquire();
            try
            {
                return await reader(command);
            }
            finally
            {
                Release(command);
            }
        }

        public async Task<IReadOnlyList<TElement>> ReadReadOnlyListAsync<TElement>(Func<T, Task<IReadOnlyList<TElement>>> reader)
        {
            var command = Acquire();
            try
            {
                return await reader(command);
            }
            finally
            {
                Release(command);
            }
        }
    }
}
