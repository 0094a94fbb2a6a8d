/*
 * Runs parallel loops under a shared concurrency cap and unwraps their AggregateException, and
 * reports progress of such loops from a background thread. All of ParallelHelper's loops use one
 * static ParallelOptions, so nested calls draw on the same limited scheduler. ParallelProgress
 * keeps the highest percent written by workers and sends it to the BimProgress sink at most every
 * 500 ms. An exception thrown by the sink reaches workers on their next Report and the caller of
 * Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Collections.Concurrent;
using Aardvark.Base;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Bim.ParserInterfaces;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    internal static class ParallelHelper
    {
        const int MinRangeSize = 16 * 1024;
        public static readonly int MaxDegreeOfParallelism = PointCloudResources.DegreeOfParallelism;
        /// <summary>
        /// Below the processor count, tasks go to a concurrent scheduler limited to that many,
        /// which bounds all loops using these options together.
        /// </summary>
        static readonly ParallelOptions Options = new ParallelOptions
        {
            MaxDegreeOfParallelism = MaxDegreeOfParallelism,
            TaskScheduler = MaxDegreeOfParallelism < Environment.ProcessorCount
                ? new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, MaxDegreeOfParallelism).ConcurrentScheduler
                : TaskScheduler.Default
        };

        public static void ForEach<T>(IEnumerable<T> source, Action<T> body)
        {
            // NoBuffering hands out items one at a time, so one long item does not keep a batch of
            // others waiting on the same thread.
            Run(() => System.Threading.Tasks.Parallel.ForEach(Partitioner.Create(source, EnumerablePartitionerOptions.NoBuffering), Options, body));
        }

        public static void For(int fromInclusive, int toExclusive, Action<int> body)
        {
            Run(() => System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, Options, body));
        }

        /// <summary>
        /// Example: 100,000 items with a cap of 8 give 100,000 / 16,384 = 6 ranges.
        /// </summary>
        public static int GetRangesCount(int count) => Math.Max(1, Math.Min(MaxDegreeOfParallelism, count / MinRangeSize));

        public static void ForRanges(int count, Action<int, int, int> body)
        {
            int rangesCount = GetRangesCount(count);

            // Bounds use long so that count × range cannot overflow; for 100,000 items in 6
            // ranges, range 0 is [0, 16666) and range 5 is [83333, 100000).
            For(0, rangesCount, range => body(range, (int)(count * (long)range / rangesCount), (int)(count * (long)(range + 1) / rangesCount)));
        }

        /// <summary>
        /// Enumerates source in a background task and processes each item on the current thread.
        /// </summary>
        public static void ForEachPipelined<T>(IEnumerable<T> source, Action<T, int> body)
        {
            // Capacity 1 keeps the producer at most one item ahead of the consumer.
            using var queue = new BlockingCollection<T>(1);
            using var cancellation = new CancellationTokenSource();

            var task = Task.Run(() =>
            {
                try
                {
                    foreach (var item in source)
                    {
                        queue.Add(item, cancellation.Token);
                    }
                }
                finally
                {
                    // Completing in finally ends the consumer loop even when the source throws;
                    // that error then surfaces from GetResult.
                    queue.CompleteAdding();
                }
            });

            try
            {
                int i = 0;
                foreach (var item in queue.GetConsumingEnumerable())
                {
                    body(item, i++);
                }
            }
            catch
            {
                // Cancelling unblocks a producer waiting in Add; its error is ignored so that the
                // consumer's exception is the one rethrown.
                cancellation.Cancel();
                try { task.Wait(); } catch { }
                throw;
            }
            task.GetAwaiter().GetResult(); // Observe exception, if any
        }

        /// <summary>
        /// .NET Task Parallel Library (TPL) throws AggregateException for any error, while previously
        /// the code was designed to throw the original exception unless the operation is cancelled.
        /// This function throws the first failure in priority order: it doesn't throw OperationCanceledException
        /// unless cancellation is the only error.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (AggregateException ex)
            {
                var inner = ex.Flatten().InnerExceptions;
                ExceptionDispatchInfo.Capture(inner.FirstOrDefault(x => x is not OperationCanceledException) ?? inner[0]).Throw();
            }
        }
    }

    /// <summary>
    /// Reports progress from multithreaded task running in the background thread. 
    /// </summary>
    internal sealed class ParallelProgress : IDisposable
    {
        static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(500);
        readonly ManualResetEventSlim _stop = new ManualResetEventSlim();
        readonly BimProgress _progress;
        readonly ServerOperationStatus _stage;
        readonly Thread _reporter;
        Exception _error;
        /// <summary>
        /// Both start at -1 so that a first value of 0 is still sent.
        /// </summary>
        int _percent = -1;
        int _reportedPercent = -1;

        public ParallelProgress(BimProgress progress, ServerOperationStatus stage)
        {
            _progress = progress;
            _stage = stage;
            _reporter = new Thread(ReportPeriodically) { IsBackground = true, Name = $"Point cloud progress ({stage})" };
            _reporter.Start();
        }

        /// <summary>
        /// Reports a new progress value; any successive lower values are ignored.
        /// </summary>
        public void Report(int percent)
        {
            // Raises an error stored by the reporter thread, so every worker stops on its next
            // report; a cancellation is wrapped in a new OperationCanceledException.
            switch (Volatile.Read(ref _error))
            {
                case OperationCanceledException cancel:
                    throw new OperationCanceledException(cancel.Message, cancel);
                case Exception error:
                    ExceptionDispatchInfo.Capture(error).Throw();
                    break;
            }

            int current;
            // Retries only when another thread changed _percent in between, and ends once the
            // stored value is at least percent.
            do
            {
                current = Volatile.Read(ref _percent);
            } while (percent > current && Interlocked.CompareExchange(ref _percent, percent, current) != current);
        }

        /// <summary>
        /// Completes the process and re-throws any error occurred during reporting.
        /// </summary>
        public void Complete()
        {
            // The reporter thread is joined first, so the final report and the _error checks run
            // without it.
            Stop();
            if (_error == null)
                TryReport();
            if (_error != null)
                ExceptionDispatchInfo.Capture(_error).Throw();
        }

        /// <summary>
        /// Stops reporting any progress.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _stop.Dispose();
        }

        void Stop()
        {
            _stop.Set();
            // Join is skipped on the reporter thread itself, which would otherwise wait on itself.
            if (_reporter.IsAlive && _reporter != Thread.CurrentThread)
                _reporter.Join();
        }

        void ReportPeriodically()
        {
            // Wait returns true once Stop sets the event; otherwise a report is tried every 500
            // ms, and a failed report ends the thread.
            while (!_stop.Wait(ReportInterval))
                if (!TryReport())
                    break;
        }

        /// <summary>
        /// Runs on the reporter thread, or in Complete after that thread has stopped, so
        /// _reportedPercent has one writer at a time. A sink exception is stored for Report and
        /// Complete to rethrow.
        /// </summary>
        bool TryReport()
        {
            int p = Volatile.Read(ref _percent);
            if (p <= _reportedPercent)
                return true;
            _reportedPercent = p;
            try
            {
                _progress.Report(BimProgressStep.Progression.WithStage(_stage).WithProgress(p));
                return true;
            }
            catch (Exception error)
            {
                Volatile.Write(ref _error, error);
                return false;
            }
        }
    }
}
