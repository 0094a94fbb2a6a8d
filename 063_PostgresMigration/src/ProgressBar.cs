namespace PostgresMigration;

using System;
using System.Text;
using System.Threading;

public class ProgressBar : IDisposable, IProgress<double>
{
    private const int BLOCK_COUNT = 10;
    private const string ANIMATION = @"|/-\";
    
    /// <summary>
    /// Eight redraws per second.
    /// </summary>
    private readonly TimeSpan _animationInterval = TimeSpan.FromSeconds(1.0 / 8);
    private readonly Timer _timer;

    private double _currentProgress;
    private string _currentText = string.Empty;
    private bool _disposed;
    private int _animationIndex;

    public ProgressBar()
    {
        // No due time is given here, so the timer stays idle until ResetTimer.
        _timer = new Timer(TimerHandler);

        // A progress bar is only for temporary display in a console window.
        // If the console output is redirected to a file, draw nothing.
        // Otherwise, we'll end up with a lot of garbage in the target file.
        if (!Console.IsOutputRedirected)
        {
            ResetTimer();
        }
    }

    public void Report(double value)
    {
        // Make sure value is in [0..1] range
        value = Math.Max(0, Math.Min(1, value));
        // The timer thread reads this value, so it is written atomically.
        Interlocked.Exchange(ref _currentProgress, value);
        // At 100% the final state is drawn at once and the timer is stopped.
        if (value == 1)
        {
            lock (_timer)
            {
                Progress();
                _disposed = true;
                _timer.Dispose();
            }
        }
    }

    private void TimerHandler(object? state)
    {
        // Locking on the timer keeps a redraw from running after Dispose has erased the bar.
        lock (_timer)
        {
            if (_disposed) return;

            Progress();

            ResetTimer();
        }
    }

    private void Progress()
    {
        // For example, 0.47 gives "[####------]  47%" followed by the spinner character.
        var progressBlockCount = (int)(_currentProgress * BLOCK_COUNT);
        var percent = (int)(_currentProgress * 100);
        var text = string.Format("[{0}{1}] {2,3}% {3}",
            new string('#', progressBlockCount), new string('-', BLOCK_COUNT - progressBlockCount),
            percent,
            ANIMATION[_animationIndex++ % ANIMATION.Length]);
        UpdateText(text);
    }

    private void UpdateText(string text)
    {
        // Get length of common portion
        var commonPrefixLength = 0;
        var commonLength = Math.Min(_currentText.Length, text.Length);
        while (commonPrefixLength < commonLength && text[commonPrefixLength] == _currentText[commonPrefixLength])
        {
            commonPrefixLength++;
        }

        // Backtrack to the first differing character
        var outputBuilder = new StringBuilder();
        // Backspaces move the cursor back to the first differing character, so only the changed
        // tail is rewritten.
        outputBuilder.Append('\b', _currentText.Length - commonPrefixLength);

        // Output new suffix
        outputBuilder.Append(text.Substring(commonPrefixLength));

        // If the new text is shorter than the old one: delete overlapping characters
        var overlapCount = _currentText.Length - text.Length;
        if (overlapCount > 0)
        {
            // Spaces blank the leftover characters, then backspaces bring the cursor back.
            outputBuilder.Append(' ', overlapCount);
            outputBuilder.Append('\b', overlapCount);
        }

        Console.Write(outputBuilder);
        _currentText = text;
    }

    private void ResetTimer()
    {
        // An infinite period makes the timer one-shot; rescheduling after each tick keeps ticks
        // from overlapping.
        _timer.Change(_animationInterval, TimeSpan.FromMilliseconds(-1));
    }

    public void Dispose()
    {
        lock (_timer)
        {
            _disposed = true;
            // Writing empty text erases the bar.
            UpdateText(string.Empty);
        }
    }
}
