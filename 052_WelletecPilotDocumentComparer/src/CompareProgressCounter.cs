using System;
using System.Threading;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Counts the steps of one comparison and reports each change to the progress given (none
    /// when null). Stages announce their steps with AddTotal and report them with Step or
    /// Advance; they may run on several threads.
    /// </summary>
    public class CompareProgressCounter
    {
        private readonly IProgress<CompareProgressInfo> _progress;
        private int _done;
        private int _total;

        public CompareProgressCounter(IProgress<CompareProgressInfo> progress)
        {
            _progress = progress;
        }

        public void AddTotal(int steps)
        {
            var total = Interlocked.Add(ref _total, steps);
            _progress?.Report(new CompareProgressInfo(Volatile.Read(ref _done), total));
        }

        public void Step()
        {
            Advance(1);
        }

        public void Advance(int steps)
        {
            if (steps <= 0)
                return;
            var done = Interlocked.Add(ref _done, steps);
            _progress?.Report(new CompareProgressInfo(done, Volatile.Read(ref _total)));
        }
    }
}
