/*
 * Tests cover the timing-based debouncers and the weak event subscriptions. Debouncer tests wait
 * on TaskCompletionSource signals capped by Timeout, then wait another 100 ms so a late extra run
 * would still be counted. Weak-event tests use a Source that raises all three event kinds together
 * and reports whether any handler is still attached. A Subscriber logs into a shared list, so a
 * dropped subscription shows up as missing entries.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xunit;

namespace Eltador.Common.Tests;

public class DebounceAndWeakEventTests
{
    /// <summary>
    /// Caps every wait so a debouncer that never fires fails the test instead of hanging it.
    /// </summary>
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    sealed class Source : INotifyPropertyChanged, INotifyCollectionChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public event NotifyCollectionChangedEventHandler? CollectionChanged;
        public event EventHandler? Plain;
        /// <summary>
        /// Tells whether the managers actually detached from the source, not just whether they
        /// stopped forwarding.
        /// </summary>
        public bool Attached => PropertyChanged != null || CollectionChanged != null || Plain != null;

        /// <summary>
        /// Fires the property, collection and plain events in that order. This order fixes the
        /// order of log entries.
        /// </summary>
        public void Raise(string name)
        {
            PropertyChanged?.Invoke(this, new(name));
            CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Reset));
            Plain?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Instance methods give each handler a target object that the garbage collector can reclaim.
    /// </summary>
    sealed class Subscriber(List<string> log)
    {
        public void OnProperty(object? sender, PropertyChangedEventArgs e) => log.Add(e.PropertyName!);
        public void OnCollection(object? sender, NotifyCollectionChangedEventArgs e) => log.Add("collection");
    }

    /// <summary>
    /// The subscriber is also passed as the third argument, the object whose lifetime bounds both
    /// subscriptions.
    /// </summary>
    static void Subscribe(Source source, Subscriber subscriber)
    {
        PropertyChangedWeakEventManager.AddHandler(source, subscriber.OnProperty, subscriber);
        CollectionChangedWeakEventManager.AddHandler(source, subscriber.OnCollection, subscriber);
    }

    /// <summary>
    /// NoInlining keeps the new Subscriber from staying reachable from the caller's frame, so the
    /// later GC.Collect can reclaim it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void SubscribeAndForget(Source source, List<string> log) => Subscribe(source, new Subscriber(log));

    [Fact]
    public async Task Debouncer_RunsOnceAfterBurst()
    {
        var runs = 0;
        var fired = new TaskCompletionSource();
        // The delay is 20 ms. The three calls below come inside that window and must collapse into
        // one run.
        var debouncer = new Debouncer(() => { Interlocked.Increment(ref runs); fired.TrySetResult(); }, 20);
        debouncer.Debounce();
        debouncer.Debounce();
        debouncer.Debounce();
        await fired.Task.WaitAsync(Timeout);
        // The extra wait gives a second, late run time to appear before runs is checked.
        await Task.Delay(100);
        Assert.Equal(1, runs);
    }

    [Fact]
    public async Task Debouncer_StopCancelsPendingRun()
    {
        var runs = 0;
        var debouncer = new Debouncer(() => runs++, 30);
        debouncer.Debounce();
        // Stopping before the 30 ms delay passes means the pending run never happens.
        debouncer.Stop();
        await Task.Delay(100);
        Assert.Equal(0, runs);
    }

    [Fact]
    public async Task DebouncerValue_RunsOnlyOnRealChange()
    {
        var runs = 0;
        var fired = new TaskCompletionSource();
        // The arguments are a 20 ms delay and an initial value of 1. fired completes on the second
        // run.
        var debouncer = new DebouncerValue<int>(() => { if (Interlocked.Increment(ref runs) == 2) fired.TrySetResult(); }, 20, 1);
        // Setting 1 equals the initial value, so nothing runs. The silent call stores 2 without
        // running.
        debouncer.SetValue(1, debounce: false);
        debouncer.SetValue(2, debounce: false, silent: true);
        Assert.Equal((0, 2), (runs, debouncer.Value));
        // A real change with debounce false runs at once, so runs is already 1 on the next line.
        debouncer.SetValue(3, debounce: false);
        Assert.Equal(1, runs);
        // The Value setter goes through the delay, so the test waits for the second run.
        debouncer.Value = 4;
        await fired.Task.WaitAsync(Timeout);
    }

    [Fact]
    public async Task DebouncerValueAsync_CoalescesChangesDuringAnUpdate()
    {
        var seen = new List<int>();
        TaskCompletionSource gate = new(), started = new(), second = new();
        // The first update blocks on the gate. Any later update signals second.
        var debouncer = new DebouncerValueAsync<int>(async v =>
        {
            seen.Add(v);
            if (seen.Count > 1) second.TrySetResult();
            else { started.SetResult(); await gate.Task; }
        }, 20);
        debouncer.Value = 1;
        await started.Task.WaitAsync(Timeout);
        // Both values arrive while the first update is still blocked. Only the latest one, 3, is
        // delivered afterwards, so 2 is never seen.
        debouncer.Value = 2;
        debouncer.Value = 3;
        gate.SetResult();
        await second.Task.WaitAsync(Timeout);
        await Task.Delay(100);
        Assert.Equal([1, 3], seen);
    }

    [Fact]
    public async Task DebouncerValueAsync_UpdatesGoOnAfterAFailedOne()
    {
        var seen = new List<int>();
        var second = new TaskCompletionSource();
        // The first call throws synchronously rather than returning a faulted task. A delay of 0
        // runs updates without waiting.
        var debouncer = new DebouncerValueAsync<int>(v =>
        {
            seen.Add(v);
            if (seen.Count == 1) throw new InvalidOperationException();
            second.TrySetResult();
            return Task.CompletedTask;
        }, 0);
        debouncer.Value = 1;
        // The second value is still delivered after the failed update.
        debouncer.Value = 2;
        await second.Task.WaitAsync(Timeout);
        Assert.Equal([1, 2], seen);
    }

    [Fact]
    public async Task DebouncerValueAsync_InitializeAdoptsValueOnlyWhenIdle()
    {
        var seen = new List<int>();
        var updated = new TaskCompletionSource();
        var debouncer = new DebouncerValueAsync<int>(v => { seen.Add(v); updated.TrySetResult(); return Task.CompletedTask; }, 20);
        // Initialize while idle sets Value without calling the update delegate.
        debouncer.Initialize(5);
        Assert.Equal(5, debouncer.Value);
        debouncer.Value = 6;
        // With the change to 6 pending, Initialize(7) is ignored, so only 6 reaches the delegate.
        debouncer.Initialize(7);
        await updated.Task.WaitAsync(Timeout);
        await Task.Delay(100);
        Assert.Equal([6], seen);
    }

    [Fact]
    public void WeakManagers_KeepLiveSubscriberAndDropCollectedOne()
    {
        Source kept = new(), dropped = new();
        var log = new List<string>();
        var live = new Subscriber(log);
        Subscribe(kept, live);
        SubscribeAndForget(dropped, log);
        // Collecting twice around the finalizer wait lets the forgotten subscriber be reclaimed.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        // The kept source logs "A" and then "collection". The dropped source's handlers find their
        // target gone, log nothing and detach.
        kept.Raise("A");
        dropped.Raise("B");
        Assert.Equal(["A", "collection"], log);
        Assert.False(dropped.Attached);
        // Without this call, live could be treated as unreachable after Subscribe and be collected
        // too.
        GC.KeepAlive(live);
    }

    [Fact]
    public void PropertyChangedWeak_ForwardsOnlyListedProperties()
    {
        var source = new Source();
        var log = new List<string>();
        var subscriber = new Subscriber(log);
        // "A" is listed twice but logged once. An empty name, which means all properties, is not
        // forwarded either.
        PropertyChangedWeakEventManager.AddHandler(source, subscriber.OnProperty, subscriber, "A", "A");
        source.Raise("A");
        source.Raise("B");
        source.Raise("");
        Assert.Equal(["A"], log);
    }

    [Fact]
    public void PropertyChangedWeak_RejectsNameAsLifetimeAndEmptyName()
    {
        var source = new Source();
        var subscriber = new Subscriber([]);
        // The string "A" lands in the lifetime parameter and is rejected there. An empty property
        // name is rejected as well, and neither call leaves a handler attached.
        Assert.Throws<ArgumentException>(() => PropertyChangedWeakEventManager.AddHandler(source, subscriber.OnProperty, "A"));
        Assert.Throws<ArgumentException>(() => PropertyChangedWeakEventManager.AddHandler(source, subscriber.OnProperty, subscriber, ""));
        Assert.False(source.Attached);
    }

    [Fact]
    public void WeakSubscriptionLifetime_DisposeEndsItsSubscriptions()
    {
        var source = new Source();
        var runs = 0;
        var lifetime = new WeakSubscriptionLifetime();
        // The unsubscribe delegate lets the wrapped handler detach itself from Plain when the
        // lifetime ends.
        var handler = WeakEventHandler.Build((_, _) => runs++, lifetime, h => source.Plain -= h);
        source.Plain += handler;
        CollectionChangedWeakEventManager.AddHandler(source, (_, _) => runs++, lifetime);
        // The plain handler and the collection handler run once each, so runs becomes 2.
        source.Raise("A");
        // Dispose ends both subscriptions and detaches them from the source, so the next raise
        // adds nothing.
        lifetime.Dispose();
        source.Raise("A");
        Assert.Equal((2, false), (runs, source.Attached));
        // The same lifetime, already disposed once, still takes a new subscription that runs.
        // Disposing it again detaches that subscription.
        CollectionChangedWeakEventManager.AddHandler(source, (_, _) => runs++, lifetime);
        source.Raise("A");
        lifetime.Dispose();
        Assert.Equal((3, false), (runs, source.Attached));
    }
}
