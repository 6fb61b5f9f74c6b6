// Stands in for the platform head's UI thread: the dispatcher (IDispatcherProvider/IDispatcher/IDispatcherTimer),
// the main thread's SynchronizationContext and its message loop, for a MAUI app run without a screen.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace CalraNex.Headless;

public sealed class HeadlessDispatcher : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly List<(long Due, Action Work, bool Counts)> _delayed = new();
    static readonly Action Wake = () => { };
    readonly Stopwatch _clock = Stopwatch.StartNew();
    public Thread MainThread { get; } = Thread.CurrentThread;

    public bool IsDispatchRequired => Thread.CurrentThread != MainThread;
    public IDispatcher? GetForCurrentThread() => this;
    public bool Dispatch(Action action) { _queue.Add(action); return true; }
    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));
    public override void Send(SendOrPostCallback d, object? state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        var done = new ManualResetEventSlim();
        Dispatch(() => { try { d(state); } finally { done.Set(); } });
        done.Wait();
    }
    public override SynchronizationContext CreateCopy() => this;

    public bool DispatchDelayed(TimeSpan delay, Action action) => Delay(delay, action, true);

    // Timer ticks do not count as work when waiting for the app to settle (a clock would never let it settle).
    bool Delay(TimeSpan delay, Action action, bool counts)
    {
        lock (_delayed) _delayed.Add((_clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds, action, counts));
        _queue.Add(Wake); // wake the loop so it sees the new due time
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    /// <summary>Runs one piece of work (posted or due), waiting at most <paramref name="waitMs"/>; false when no counted work ran.</summary>
    public bool RunOne(int waitMs)
    {
        Action? work = null;
        var counts = true;
        lock (_delayed)
        {
            var i = _delayed.FindIndex(d => d.Due <= _clock.ElapsedMilliseconds);
            if (i >= 0) { (_, work, counts) = _delayed[i]; _delayed.RemoveAt(i); }
            else if (_delayed.Count > 0) waitMs = (int)Math.Clamp(_delayed.Min(d => d.Due) - _clock.ElapsedMilliseconds, 0, waitMs);
        }
        if (work == null && !_queue.TryTake(out work, waitMs)) return false;
        if (work == Wake) return false;
        var old = Current;
        SetSynchronizationContext(this);
        try { work(); }
        catch (Exception ex) { Console.WriteLine($"[error] {ex.GetType().Name}: {ex.Message}"); }
        finally { SetSynchronizationContext(old); }
        return counts;
    }

    /// <summary>Runs the loop until nothing has run for <paramref name="quietMs"/> (or <paramref name="maxMs"/> passed).</summary>
    public void RunUntilIdle(int quietMs = 300, int maxMs = 30000)
    {
        var start = _clock.ElapsedMilliseconds;
        var lastWork = start;
        while (_clock.ElapsedMilliseconds - lastWork < quietMs && _clock.ElapsedMilliseconds - start < maxMs)
            if (RunOne(Math.Max(1, quietMs - (int)(_clock.ElapsedMilliseconds - lastWork)))) lastWork = _clock.ElapsedMilliseconds;
    }

    /// <summary>Runs the loop until <paramref name="task"/> ends, then returns its result.</summary>
    public T RunUntil<T>(Task<T> task)
    {
        while (!task.IsCompleted) RunOne(20);
        return task.GetAwaiter().GetResult();
    }

    sealed class Timer(HeadlessDispatcher owner) : IDispatcherTimer
    {
        int _generation;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler? Tick;
        public void Start() { if (IsRunning) return; IsRunning = true; Schedule(++_generation); }
        public void Stop() { IsRunning = false; _generation++; }
        void Schedule(int generation) => owner.Delay(Interval, () =>
        {
            if (!IsRunning || generation != _generation) return;
            if (!IsRepeating) IsRunning = false;
            Tick?.Invoke(this, EventArgs.Empty);
            if (IsRunning && IsRepeating && generation == _generation) Schedule(generation);
        }, false);
    }
}
