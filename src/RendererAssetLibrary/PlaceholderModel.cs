using System;
using System.Threading;
using Eltador.RendererApi.DataModel;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Reference-counts placed instances. NoInstancesLeft is raised when the count is zero and the
/// model is not pinned.
/// </summary>
public class PlaceholderModel
{
    private int _instanceCount;

    /// <summary>
    /// Obtains the id given to this model by the Custom Asset Editor.
    /// </summary>
    public uint Id { get; private set; }

    /// <summary>
    /// Obtains the data of this placeholder model.
    /// </summary>
    public PlaceholderData Data { get; private set; }

    /// <summary>
    /// Obtains the amount of placed instances which use this placeholder model as source.
    /// </summary>
    public int InstanceCount => _instanceCount;

    /// <summary>
    /// Increments the instance count.
    /// </summary>
    public void IncrementInstanceCount()
    {
        Interlocked.Increment(ref _instanceCount);
    }

    /// <summary>
    /// Decrements the instance count.
    /// </summary>
    public void DecrementInstanceCount()
    {
        // Decrementing at zero throws instead of letting the count go negative.
        if (_instanceCount == 0) throw new InvalidOperationException();
        var currentCount = Interlocked.Decrement(ref _instanceCount);
        // While pinned, reaching zero raises nothing; Unpin raises the event later if the count is
        // still zero.
        if (currentCount == 0 && !IsPinned)
        {
            NoInstancesLeft?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Obtains a value indicating whether this placeholder model has intentionally been pinned.
    /// An unplaced pinned model stays placed in the scene currently.
    /// </summary>
    public bool IsPinned { get; private set; }

    /// <summary>
    /// Pins this placeholder.
    /// </summary>
    public void Pin()
    {
        IsPinned = true;
    }

    /// <summary>
    /// Unpins this placeholder.
    /// </summary>
    public void Unpin()
    {
        // Unpinning an unpinned model returns early, so the event is not raised a second time.
        if (!IsPinned) return;
        IsPinned = false;
        if (_instanceCount == 0)
        {
            NoInstancesLeft?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raised when the instance count of this placeholder reaches zero.
    /// </summary>
    public event EventHandler NoInstancesLeft;

    public PlaceholderModel(uint modelId, PlaceholderData data)
    {
        Id = modelId;
        Data = data;
    }
}
