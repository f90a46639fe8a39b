using System.Runtime.CompilerServices;
using Eltador.Materials;
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;
using Xunit;
using static Eltador.Materials.EltadorMaterialTypeConverter;

namespace Eltador.Common.Tests;

public class RendererApiTests
{
    readonly StandInRenderer _r = new();

    [Theory]
    [InlineData(EltadorMaterialType.GRASS, MaterialType.Grass)]
    [InlineData(EltadorMaterialType.CARPET, MaterialType.Grass)]
    [InlineData(EltadorMaterialType.SELF_ILLUMINATED, MaterialType.Default)]
    public void MaterialType_MapsToRendererAndBack(EltadorMaterialType type, MaterialType rendererType)
    {
        // CARPET and GRASS both become Grass, and SELF_ILLUMINATED becomes Default, so the reverse
        // conversion must tell them apart by the other parameters set below.
        Assert.Equal(rendererType, ConvertToRenderingApiMaterialType(type));
        var material = new MaterialParameter
        {
            materialType = rendererType,
            grassParams = { textureType = type == EltadorMaterialType.CARPET ? GrassTextureType.Carpet : GrassTextureType.Grass },
            emissiveStrength = type == EltadorMaterialType.SELF_ILLUMINATED ? 1 : 0
        };
        Assert.Equal(type, ConvertFromRenderingApiMaterial(material));
    }

    [Fact]
    public void MaterialType_EmissionOnlyMakesDefaultSelfIlluminated()
        => Assert.Equal(EltadorMaterialType.GLASS, ConvertFromRenderingApiMaterial(new() { materialType = MaterialType.Glass, emissiveStrength = 1 }));

    [Fact]
    public void MaterialType_UnknownFallsBackToDefaultButThrowsBack()
    {
        // An unknown value falls back to Default going out, but an unknown renderer type coming
        // back throws ArgumentException with a message starting "MaterialType.99".
        Assert.Equal(MaterialType.Default, ConvertToRenderingApiMaterialType((EltadorMaterialType)99));
        var e = Assert.Throws<ArgumentException>(() => ConvertFromRenderingApiMaterial(new() { materialType = (MaterialType)99 }));
        Assert.StartsWith("MaterialType.99", e.Message);
    }

    /// <summary>Without a lifetime, subscribes with one that nothing keeps.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void Subscribe(StandInRenderer r, List<string> log, object? lifetime = null)
    {
        // The fresh object is created inside this non-inlined method, so once it returns no local
        // in the test's frame can still hold it, and only the weak registrations refer to it.
        lifetime ??= new object();
        r.AddStartedWeakEventHandler((_, _) => log.Add("started"), lifetime);
        r.AddStoppedWeakEventHandler((_, _) => log.Add("stopped"), lifetime);
    }

    [Fact]
    public void WeakStartedStoppedHandlers_RunOnlyWhileLifetimeLives()
    {
        var (kept, lost, lifetime) = (new List<string>(), new List<string>(), new object());
        Subscribe(_r, kept, lifetime);
        Subscribe(_r, lost);
        // Collecting, waiting for finalizers and collecting again makes sure the unreferenced
        // lifetime object is gone before the events are raised.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        _r.Start();
        _r.Stop();
        Assert.Equal(["started", "stopped"], kept);
        Assert.Empty(lost);
        // Keeps the kept lifetime reachable until after Start and Stop; without it the object
        // could be collected early, and the kept handlers would not run.
        GC.KeepAlive(lifetime);
    }

    /// <summary>
    /// Nine rotation-scale values followed by three translation values, so two transformations can
    /// be compared as flat arrays.
    /// </summary>
    static float[] Flat(PlaceholderTransformation t) => [.. t.RotationScale, .. t.Translation];

    [Fact]
    public void PlaceholderTransformation_RoundTripsThroughMatrices()
    {
        var t = new PlaceholderTransformation { RotationScale = [1, 2, 3, 4, 5, 6, 7, 8, 9], Translation = [10, 11, 12] };
        var m = t.ToMatrix();
        // The nine values fill m00 to m22 in order, the translation goes to m30–m32, and m33 is 1.
        Assert.Equal(new dmat4 { m00 = 1, m01 = 2, m02 = 3, m10 = 4, m11 = 5, m12 = 6, m20 = 7, m21 = 8, m22 = 9, m30 = 10, m31 = 11, m32 = 12, m33 = 1 }, m);
        Assert.Equal(Flat(t), Flat(m.ToPlaceholderTransformation()));
    }

    void RaiseEntity(int modelId, SelectionStatusChange status)
        => _r.RaiseEntitySelectionStatusChange(modelId, 4, EntitySelectionTargetType.GEOMETRY, status, new vec3(1, 2, 3));

    [Fact]
    public void SelectionState_TracksRendererSelectionAndHover()
    {
        var state = new SelectionState(_r, new RecordingLogger());
        var (events, changed) = (new List<SelectionEventArgs>(), new List<string?>());
        state.SelectionChanged += (_, e) => events.Add(e);
        state.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        _r.Start();
        RaiseEntity(3, SelectionStatusChange.Select);
        _r.RaiseAnnotationSelectionChanged(7, SelectionStatusChange.Hover);
        // An entity Select for model 3 becomes an Entity instance id with instance 4, and an
        // annotation Hover sets HoveredAnnotation without selecting anything; each raises one
        // SelectionChanged.
        Assert.Equal(new RendererInstanceId(3, 4, SceneEntityType.Entity), state.SelectedInstance);
        Assert.Equal(7, state.HoveredAnnotation);
        Assert.Equal(2, events.Count);
        Assert.Contains(nameof(state.SelectedInstance), changed);
    }

    [Theory]
    [InlineData(false, 3, SelectionStatusChange.Deselect)]
    [InlineData(false, -1, SelectionStatusChange.Select)]
    [InlineData(true, 0, SelectionStatusChange.Select)]
    [InlineData(true, 5, SelectionStatusChange.Deselect)]
    public void SelectionState_DeselectOrNoTargetLeavesNothingSelected(bool annotation, int id, SelectionStatusChange status)
    {
        var state = new SelectionState(_r, new RecordingLogger());
        _r.Start();
        RaiseEntity(3, SelectionStatusChange.Select);
        if (annotation) _r.RaiseAnnotationSelectionChanged(id, status); else RaiseEntity(id, status);
        Assert.Null(state.SelectedInstance);
        Assert.Null(state.SelectedAnnotation);
    }

    [Fact]
    public void SelectionState_ListensOnlyWhileRendererRuns()
    {
        var state = new SelectionState(_r, new RecordingLogger());
        var events = 0;
        state.SelectionChanged += (_, _) => events++;
        _r.Start();
        _r.Stop();
        // These events arrive while the renderer is stopped and are ignored; only the two raised
        // after the restart count.
        RaiseEntity(3, SelectionStatusChange.Select);
        _r.RaiseAnnotationSelectionChanged(1, SelectionStatusChange.Select);
        _r.Start();
        RaiseEntity(3, SelectionStatusChange.Select);
        _r.RaiseAnnotationSelectionChanged(1, SelectionStatusChange.Select);
        Assert.Equal(2, events);
    }

    [Fact]
    public void SelectionState_HandlerFailureIsLoggedAfterStoring()
    {
        var log = new RecordingLogger();
        var state = new SelectionState(_r, log);
        // The throwing handler runs after the state is stored, and each of the two failures is
        // logged, giving two messages.
        state.SelectionChanged += (_, _) => throw new InvalidOperationException();
        _r.Start();
        RaiseEntity(3, SelectionStatusChange.Select);
        _r.RaiseAnnotationSelectionChanged(5, SelectionStatusChange.Hover);
        Assert.NotNull(state.SelectedInstance);
        Assert.Equal(5, state.HoveredAnnotation);
        Assert.Equal(2, log.Messages.Count);
    }
}
