/*
 * Checks the observable collection wrappers: batch updates, writes through a dispatcher,
 * transforming, grouped, filtered and sorted views, composite collections and the list comparer.
 * Each wrapper is driven through changes to its source, and the test compares the items and event
 * actions it shows. InlineDispatcher runs each action at once on the calling thread and counts the
 * calls, so events can be asserted right after each change. BlockMoveSource raises one Move event
 * for several items, which the per-item Move of ObservableCollection cannot do.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Eltador.Collections;
using Eltador.Comparer;
using Eltador.Data;
using Xunit;
using static System.Collections.Specialized.NotifyCollectionChangedAction;
using CompositeCollection = Eltador.Data.CompositeCollection;

namespace Eltador.Common.Tests;

public class CollectionTests
{
    /// <summary>
    /// Records the action of every CollectionChanged event in order.
    /// </summary>
    static List<NotifyCollectionChangedAction> Log(INotifyCollectionChanged c)
    {
        var log = new List<NotifyCollectionChangedAction>();
        c.CollectionChanged += (_, e) => log.Add(e.Action);
        return log;
    }

    [Fact]
    public void BatchUpdate_NestedScopesEndInOneReset()
    {
        var c = new BatchUpdateObservableCollection<int>();
        var log = Log(c);
        using (c.BatchUpdate())
        {
            var inner = c.BatchUpdate();
            c.Add(1);
            // The second Dispose of the inner scope must not end the outer batch, so no event
            // fires until the outer using block ends.
            inner.Dispose();
            inner.Dispose();
            c.Add(2);
            Assert.Empty(log);
        }
        Assert.Equal([Reset], log);
        Assert.Equal([1, 2], c);
    }

    [Fact]
    public void ThreadSafeWrite_EveryWriteRunsThroughDispatcher()
    {
        var d = new InlineDispatcher();
        var c = new ThreadSafeWriteAccessObservableCollection<int>(d, [1]);
        var inside = new List<bool>();
        c.CollectionChanged += (_, _) => inside.Add(d.Inside);
        // Six writes, and each of them runs inside one dispatcher call, so every event fires while
        // Inside is true.
        c.Add(2); c.Insert(0, 3); c.Move(0, 2); c[0] = 4; c.RemoveAt(0); c.Clear();
        Assert.Equal(Enumerable.Repeat(true, 6), inside);
        Assert.Equal(6, d.Calls);
    }

    [Fact]
    public void Transforming_MirrorsSourceAndCleansUpRemovedItems()
    {
        var src = new ObservableCollection<int> { 1, 2 };
        var cleaned = new List<string>();
        var t = TransformingObservableCollection<string, int>.FromSource(new InlineDispatcher(), src, i => $"#{i}", cleaned.Add);
        // [1,2] → [1,2,3] → [0,1,2,3] → [1,2,3,0]. RemoveAt(1) removes 2 and cleans "#2".
        // Replacing 1 with 9 cleans "#1", leaving [9,3,0].
        src.Add(3); src.Insert(0, 0); src.Move(0, 3); src.RemoveAt(1); src[0] = 9;
        Assert.Equal(["#9", "#3", "#0"], t);
        Assert.Equal(["#2", "#1"], cleaned);
        // Dispose cleans the remaining items in order and detaches from the source, so the later
        // Add is not mirrored.
        t.Dispose();
        src.Add(5);
        Assert.Empty(t);
        Assert.Equal(["#2", "#1", "#9", "#3", "#0"], cleaned);
    }

    [Fact]
    public void Transforming_ResetFromNonEmptySourceRebuildsMirror()
    {
        var src = new BatchUpdateObservableCollection<int> { 1 };
        var cleaned = new List<int>();
        var t = TransformingObservableCollection<int, int>.FromSource(new InlineDispatcher(), src, i => i * 10, cleaned.Add);
        // The batch ends in a Reset, so the mirror is rebuilt from scratch: the old 10 is cleaned
        // and 10, 20 and 30 are newly made.
        using (src.BatchUpdate()) { src.Add(2); src.Add(3); }
        Assert.Equal([10, 20, 30], t);
        Assert.Equal([10], cleaned);
    }

    [Fact]
    public void Transforming_BlockMoveKeepsItemsWithoutCleanup()
    {
        var src = new BlockMoveSource<string>("a", "b", "c", "d", "e", "f");
        var cleaned = new List<string>();
        var t = TransformingObservableCollection<string, string>.FromSource(new InlineDispatcher(), src, s => s.ToUpperInvariant(), cleaned.Add);
        // a b c d e f → d e a b c f → d e c f a b. The mirror moves the same blocks without making
        // or cleaning any items.
        src.MoveBlock(3, 2, 0);
        src.MoveBlock(2, 2, 4);
        Assert.Equal(["D", "E", "C", "F", "A", "B"], t);
        Assert.Empty(cleaned);
    }

    public sealed record Part(string Name, string Kind);

    [Fact]
    public void Grouped_OneEntryPerPropertyValueFollowingTheSource()
    {
        var src = new ObservableCollection<Part> { new("a", "x"), new("b", "y"), new("c", "x") };
        var cleaned = new List<object>();
        // Groups are keyed by the Kind property and built by the factory. The cleanup receives the
        // group of a key that no longer has items.
        var groups = src.ToGroupedCollection(new InlineDispatcher(), nameof(Part.Kind), (key, items) => (key, items), g => cleaned.Add(g.key));
        string[] Shown() => [.. groups.Select(g => $"{g.key}:{g.items.Count}")];
        Assert.Equal(["x:2", "y:1"], Shown());
        src.RemoveAt(1);
        src.Add(new("d", "z"));
        // Removing b empties group y, which is cleaned. d opens group z after x.
        Assert.Equal(["x:2", "z:1"], Shown());
        Assert.Equal(["y"], cleaned);
    }

    [Fact]
    public void Filtered_FollowsSourceAndFilterChanges()
    {
        var src = new BatchUpdateObservableCollection<int> { 1, 5, 3 };
        var f = new FilteredObservableCollection<int>(src, x => x > 2);
        var log = Log(f);
        // [1,5,3] becomes [1,4,5,3], raising Add. Inserting 0 raises nothing because 0 is filtered
        // out. Move(4,0) brings 3 to the front, raising Move. Move(1,4) moves 0, which is filtered
        // out, so the visible order is unchanged and no event fires.
        src.Insert(1, 4); src.Insert(0, 0); src.Move(4, 0); src.Move(1, 4);
        Assert.Equal([3, 4, 5], f);
        using (src.BatchUpdate()) src.Add(9);
        Assert.Equal([3, 4, 5, 9], f);
        // Changing the filter rebuilds from the source order [3,1,4,5,0,9] and raises Reset, as
        // the batch did before.
        f.Filter(x => x < 5);
        Assert.Equal([3, 1, 4, 0], f);
        Assert.Equal([Add, Move, Reset, Reset], log);
    }

    [Fact]
    public void Filtered_BlockMoveKeepsOrderInBothDirections()
    {
        var src = new BlockMoveSource<int>(1, 5, 3, 8, 2, 7);
        var f = new FilteredObservableCollection<int>(src, x => x > 2);
        // 1 5 3 8 2 7 → 8 2 1 5 3 7, so the filtered view is 8 5 3 7. The next move gives 1 5 3 7
        // 8 2.
        src.MoveBlock(3, 2, 0);
        Assert.Equal([8, 5, 3, 7], f);
        src.MoveBlock(0, 2, 4);
        src.Add(9);
        Assert.Equal([5, 3, 7, 8, 9], f);
    }

    [Fact]
    public void Filtered_RemoveAndReplaceTakeTheItemAtItsPlace()
    {
        var src = new ObservableCollection<int> { 1, 5, 14, 14, 16, 5 };
        var f = new FilteredObservableCollection<int>(src, x => x > 2);
        // 5 appears twice. The item at the removed source position goes, not the first equal one.
        src.RemoveAt(5);
        Assert.Equal([5, 14, 14, 16], f);
        src.Add(5);
        // Replaces the re-added 5 at index 5 with 20, again by position.
        src[5] = 20;
        Assert.Equal([5, 14, 14, 16, 20], f);
    }

    [Fact]
    public void Sorted_KeepsOrderThroughSourceChangesAndResort()
    {
        var src = new BatchUpdateObservableCollection<int> { 5, 1, 4 };
        var s = new SortedObservableCollection<int>(src, (a, b) => a.CompareTo(b));
        // A fixed seed keeps the 40 random additions the same on every run.
        var rnd = new Random(7);
        for (var i = 0; i < 40; i++) src.Add(rnd.Next(20));
        src.Remove(4); src[0] = 30; src.Move(0, 3);
        using (src.BatchUpdate()) src.Add(-1);
        Assert.Equal(src.Order(), s);
        s.Sort((a, b) => b.CompareTo(a));
        Assert.Equal(src.OrderDescending(), s);
    }

    [Fact]
    public void Composite_FlattensItemsAndFollowsContainers()
    {
        var inner = new ObservableCollection<object> { "b" };
        var box = new CollectionContainer { Collection = inner };
        var cc = new CompositeCollection { "a", box, "d" };
        var log = Log(cc);
        inner.Add("c");
        // Here, growth of the inner collection, swapping the container's collection and removing
        // the container all raise Reset. After the container is removed or its collection swapped,
        // the old collection no longer raises anything.
        Assert.Equal<object>(["a", "b", "c", "d"], cc);
        box.Collection = new ObservableCollection<object> { "x" };
        inner.Add("z");
        Assert.Equal<object>(["a", "x", "d"], cc);
        cc.Remove(box);
        box.Collection = inner;
        cc.Add("e");
        Assert.Equal<object>(["a", "d", "e"], cc);
        Assert.Equal([Reset, Reset, Reset, Add], log);
    }

    [Theory]
    [InlineData(typeof(CompositeCollection))]
    [InlineData(typeof(Eltador.Collections.CompositeCollection))]
    public void Composite_RaisesIndicesInTheFlattenedList(Type type)
    {
        var inner = new ObservableCollection<object> { "b", "c" };
        var cc = (System.Collections.IList)Activator.CreateInstance(type)!;
        cc.Add("a"); cc.Add(new CollectionContainer { Collection = inner }); cc.Add("d");
        var mirror = cc.Cast<object>().ToList();
        ((INotifyCollectionChanged)cc).CollectionChanged += (_, e) =>
        {
            if (e.Action == Reset) mirror = cc.Cast<object>().ToList();
            if (e.OldItems != null) mirror.RemoveAt(e.OldStartingIndex);
            if (e.NewItems != null) mirror.Insert(e.NewStartingIndex, e.NewItems[0]!);
        };
        inner.Add("x");
        cc.Add("e");
        cc.Add("a");
        // Index 2 counts the container as one item, so d is replaced. In the flattened list that
        // is position 4: a b c x D e a.
        cc[2] = "D";
        cc.RemoveAt(0);
        // Again counted over the composite's own items, box, D, e, a, so y goes after D: b c x D y
        // e a.
        cc.Insert(2, "y");
        Assert.Equal<object>(["b", "c", "x", "D", "y", "e", "a"], mirror);
        Assert.Equal(cc.Cast<object>(), mirror);
    }

    [Theory]
    [InlineData(typeof(CompositeCollection))]
    [InlineData(typeof(Eltador.Collections.CompositeCollection))]
    public void Composite_RejectsContainerItAlreadyHasButTakesItBackIntoItsSlot(Type type)
    {
        var box = new CollectionContainer();
        var cc = (System.Collections.IList)Activator.CreateInstance(type)!;
        cc.Add(box);
        // Adding or inserting a container that is already present throws, but assigning it to its
        // own slot is allowed.
        Assert.Throws<ArgumentException>(() => cc.Add(box));
        Assert.Throws<ArgumentException>(() => cc.Insert(0, box));
        cc[0] = box;
        cc.Remove(box);
        cc.Add(box);
        Assert.Equal(0, cc.IndexOf(box));
    }

    [Theory]
    [InlineData(new[] { "a", null }, new[] { "a", null }, true)]
    [InlineData(new[] { "a", "b" }, new[] { "b", "a" }, false)]
    [InlineData(new[] { "a" }, new[] { "a", "b" }, false)]
    [InlineData(new[] { "a" }, null, false)]
    public void ListComparer_ComparesItemsInOrder(string?[] a, string?[]? b, bool equal)
    {
        var c = new ListComparer<string?>();
        List<string?> x = [.. a], y = b?.ToList()!;
        // Items are compared in order, including nulls, and a null list never equals a non-null
        // one.
        Assert.Equal(equal, c.Equals(x, y));
        // Equal lists must also hash equally.
        if (equal) Assert.Equal(c.GetHashCode(x), c.GetHashCode(y));
    }
}

/// <summary>A source that raises one Move event for a block of items, as custom sources may.</summary>
sealed class BlockMoveSource<T>(params T[] items) : ObservableCollection<T>(items)
{
    /// <summary>
    /// Removes count items from index from, then inserts them starting at index to, counted in the
    /// list after removal. Changing Items directly raises no per-item events, so the single Move
    /// event below is the only one.
    /// </summary>
    public void MoveBlock(int from, int count, int to)
    {
        var block = Items.Skip(from).Take(count).ToList();
        for (var i = 0; i < count; i++) Items.RemoveAt(from);
        for (var i = 0; i < count; i++) Items.Insert(to + i, block[i]);
        // The args list the whole block, with to as the new index and from as the old index.
        OnCollectionChanged(new(NotifyCollectionChangedAction.Move, block, to, from));
    }
}

/// <summary>
/// Runs every action synchronously on the calling thread. Calls counts the Invoke calls, and Inside
/// is true only while an action runs.
/// </summary>
sealed class InlineDispatcher : IDispatcher
{
    public int Calls;
    public bool Inside;

    public void Invoke(Action action, CancellationToken token = default)
    {
        Calls++;
        Inside = true;
        try { action(); } finally { Inside = false; }
    }

    /// <summary>
    /// Post runs at once through Invoke, so posted work also counts as a call.
    /// </summary>
    public void Post(Action action) => Invoke(action);
    /// <summary>
    /// The other overloads throw NotSupportedException, so a wrapper that uses them makes the test
    /// fail.
    /// </summary>
    public void Invoke(Func<Task> function, CancellationToken token = default) => throw new NotSupportedException();
    public T Invoke<T>(Func<T> func, CancellationToken token = default) => throw new NotSupportedException();
    public Task InvokeAsync(Action action, CancellationToken token = default) => throw new NotSupportedException();
    public Task InvokeAsync(Func<Task> function, CancellationToken token = default) => throw new NotSupportedException();
    public bool CheckAccess() => true;
}
