/*
 * Wraps a working-days calculator so that calendar-day requests wait until Initialized signals
 * that calendar data is ready. Initialized sets a flag and completes a task source under a lock,
 * then raises the stored initialization handlers. CalculateCalendarDayAsync awaits that task
 * before delegating, and change subscriptions pass straight through to the wrapped calculator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public class WorkingDaysCalculatorAsyncWrapper : IAsyncWorkingDaysCalculator, ICalendarInitializer
    {
        private IWorkingDaysCalculator _calculator;
        private TaskCompletionSource<bool> _tsc;
        private bool _initialized;
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _subscriptions = new FastSmartWeakEventThreadSafe<EventHandler>();
        private object _locker = new object();

        public WorkingDaysCalculatorAsyncWrapper(IWorkingDaysCalculator calculator)
        {
            _calculator = calculator;
            // RunContinuationsAsynchronously keeps awaiting callers from resuming inline inside
            // SetResult while Initialized still holds the lock.
            _tsc = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public bool IsInitialized
        {
            get
            {
                lock (_locker)
                {
                    return _initialized;
                }
            }
            
        }

        /// <summary>
        /// A handler added after initialization is invoked at once instead of being stored, so late
        /// subscribers still see it. The flag is checked again under the lock so no handler is
        /// stored after Initialized has already set the flag.
        /// </summary>
        public event EventHandler OnInitialization
        {
            add
            {
                if (_initialized)
                {
                    value(this, EventArgs.Empty);
                    return;
                }
                lock (_locker)
                {
                    if (_initialized)
                    {
                        value(this, EventArgs.Empty);
                        return;
                    }
                    _subscriptions.Add(value);
                }
            }
            remove
            {
                _subscriptions.Remove(value);
            }
        }

        public event EventHandler<CalendarChangedEventArgs> OnChanged
        {
            add
            {
                _calculator.OnChanged += value;
            }
            remove
            {
                _calculator.OnChanged -= value;
            }
        }

        public async Task<ICalendarDay> CalculateCalendarDayAsync(IPersonalWorkingDaysCalculator cache, DateTime date)
        {
            await WaitForInitizalizationAsync();
            return _calculator.CalculateCalendarDay(cache, date);
        }

       
        /// <summary>
        /// Only the first call has any effect; the handler list is raised after the lock is
        /// released.
        /// </summary>
        public void Initialized()
        {
            if (_initialized)
                return;
            lock (_locker)
            {
                if (_initialized)
                    return;
                _initialized = true;
                if (!_tsc.Task.IsCompleted)
                    _tsc.SetResult(true);
            }
            _subscriptions?.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a completed task once initialization is done, otherwise the pending task that
        /// Initialized completes.
        /// </summary>
        private Task WaitForInitizalizationAsync()
        {
            lock (_locker)
            {
                if (_tsc.Task.IsCompleted)
                    return Task.CompletedTask;
                return _tsc.Task;
            }
        }
    }
}
