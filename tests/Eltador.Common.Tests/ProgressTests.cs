/*
 * Tests for progress reporting: ProgressInfo and its three modes, the clamping of its values and
 * its cancellation, and the two aggregates over several ProgressInfo children.
 * CombinedProgressInfo averages its children's percentages, and StackedProgressInfo shows
 * whichever entry is on top. The Names helper records PropertyChanged names in the order they were
 * raised, which lets the tests assert which notifications an aggregate forwards and in what order.
 * The linker test waits for a change event, because Progress<T> delivers its reports
 * asynchronously.
 */
using System.ComponentModel;
using Eltador.Progress;
using Xunit;

namespace Eltador.Common.Tests;

public class ProgressTests
{
    /// <summary>
    /// The returned list keeps filling for as long as the object raises events, so callers clear it
    /// between steps.
    /// </summary>
    static List<string?> Names(INotifyPropertyChanged o)
    {
        var names = new List<string?>();
        o.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        return names;
    }

    [Fact]
    public void ProgressInfo_SwitchesBetweenModes()
    {
        var p = new ProgressInfo();
        p.SetProgress(3, 7, "T", "x");
        Assert.Equal((ProgressMode.Fraction, 3, 7, "x"), (p.Mode, p.Value, p.Maximum, p.Text));
        p.SetProgress(150, "T");
        // In percentage mode the maximum is 100, 150 is clamped down to 100, and the overload
        // without text leaves Text null.
        Assert.Equal((ProgressMode.Percentage, 100, 100, null), (p.Mode, p.Value, p.Maximum, p.Text));
        p.SetIndeterminate("U");
        // Indeterminate mode reports zero for both Value and Maximum.
        Assert.Equal((ProgressMode.Indeterminate, 0, 0, "U"), (p.Mode, p.Value, p.Maximum, p.Title));
        p.Complete();
        Assert.True(p.Completed);
    }

    [Theory]
    [InlineData(20, 50, 60)]
    [InlineData(0, 100, 99)]
    [InlineData(0, -10, 0)]
    public void ProgressInfo_BasedProgressMapsAboveBaseAndClamps(int baseProgress, int partial, int expected)
    {
        var p = new ProgressInfo();
        p.SetBasedProgress(baseProgress, partial, 100, "T");
        Assert.Equal(expected, p.Value);
    }

    [Fact]
    public void ProgressInfo_CancelCommandMarksCanceledBeforeCompleted()
    {
        var p = new ProgressInfo();
        using var cts = new CancellationTokenSource();
        p.SetCancellationTokenSource(cts);
        bool? canceledWhenCompleted = null;
        // Canceled is read at the moment Completed is announced, so the assertion checks that
        // cancellation is marked first.
        p.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(p.Completed)) canceledWhenCompleted = p.Canceled; };
        p.CancelCommand!.Execute(null);
        Assert.True(cts.IsCancellationRequested);
        Assert.True(canceledWhenCompleted);
    }

    [Fact]
    public void Combined_AveragesChildrenAndForwardsTheirChanges()
    {
        ProgressInfo a = new(), b = new();
        a.SetProgress(40, "A");
        b.SetProgress(81, "B");
        var c = new CombinedProgressInfo([a, b]);
        var names = Names(c);
        a.SetProgress(50, "A2");
        Assert.Equal(["Value", "Title"], names);
        // The children are at 50 and 81, so (50 + 81) / 2 = 65.5 truncates to 65; one child change
        // raises Value and then Title.
        Assert.Equal((65, "A2"), (c.Value, c.Title));
        b.Complete();
        // The aggregate completes only after every child has completed.
        Assert.Equal(("A2", false), (c.Title, c.Completed));
        a.Complete();
        Assert.Equal(("B", true), (c.Title, c.Completed));
        using var cts = new CancellationTokenSource();
        c.SetCancellationTokenSource(cts);
        c.CancelCommand!.Execute(null);
        Assert.True(c.Canceled);
    }

    [Fact]
    public void Combined_CountsEachChildAsItsOwnPercentage()
    {
        ProgressInfo a = new(), b = new(), c = new();
        a.SetProgress(40, "A");
        b.SetProgress(3, 4, "B");
        c.SetIndeterminate("C");
        // 3 of 4 counts as 75%, so (40 + 75) / 2 = 57.5 gives 57; an indeterminate child counts as
        // 0, so (40 + 75 + 0) / 3 = 38.3 gives 38.
        Assert.Equal(57, new CombinedProgressInfo([a, b]).Value);
        Assert.Equal(38, new CombinedProgressInfo([a, b, c]).Value);
    }

    [Fact]
    public void Stacked_ShowsTopEntryAndDropsFinishedOnes()
    {
        ProgressInfo bottom = new(), middle = new(), top = new();
        bottom.SetProgress(10, "bottom");
        top.SetProgress(50, "top");
        var s = new StackedProgressInfo(bottom);
        s.AddProgressInfo(middle);
        s.AddProgressInfo(top);
        Assert.Equal(("top", 50), (s.Title, s.Value));
        var names = Names(s);
        middle.Complete();
        bottom.SetProgress(20, "b2");
        // Changes to entries below the top, including the middle one completing, raise nothing on
        // the stack.
        Assert.Empty(names);
        top.Complete();
        // When the top completes, the completed middle entry is skipped and the bottom one is
        // shown.
        Assert.Equal(("b2", 20, false), (s.Title, s.Value, s.Completed));
        bottom.Complete();
        Assert.True(s.Completed);
    }

    [Fact]
    public void Stacked_PassesOnTopEntryModeMaximumAndCancelCommand()
    {
        var top = new ProgressInfo();
        var s = new StackedProgressInfo(top);
        var names = Names(s);
        top.SetProgress(3, 7, "t");
        // A fraction update forwards Value, Maximum, Mode and then Title; the indeterminate update
        // keeps the same title and so raises no Title.
        Assert.Equal(["Value", "Maximum", "Mode", "Title"], names);
        names.Clear();
        top.SetIndeterminate("t");
        Assert.Equal(["Value", "Maximum", "Mode"], names);
        names.Clear();
        using var cts = new CancellationTokenSource();
        top.SetCancellationTokenSource(cts);
        Assert.Equal(["CancelCommand"], names);
    }

    [Fact]
    public async Task Linker_ScalesReportsToPercent()
    {
        var p = new ProgressInfo();
        var progress = new Progress<int>();
        // The maximum is 120, so a report of 30 maps to 30 × 100 / 120 = 25 percent; Text stays
        // null until the first report.
        ProgressInfoLinker.LinkProgressAndPercentageProgressInfo(progress, p, 120, "T", "m");
        Assert.Equal((0, "T", null), (p.Value, p.Title, p.Text));
        var reported = new TaskCompletionSource();
        // The test waits for Text to change because Progress<T> posts each report instead of
        // running it inline.
        p.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(p.Text)) reported.TrySetResult(); };
        ((IProgress<int>)progress).Report(30);
        await reported.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal((25, "m"), (p.Value, p.Text));
    }
}
