using Eltador.Cad;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.EltadorViews;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using Xunit;
using CadSun = Eltador.Cad.Views.ExplicitSunPosition;

namespace Eltador.Common.Tests;

public class ViewTests
{
    readonly StandInRenderer _renderer = new();
    readonly InMemoryCadHost _host = new();
    readonly RecordingLogger _log = new();

    SunPosition SendAndReadBack(SunPosition sun)
    {
        _renderer.Start();
        new SunSettingsUpdater(_renderer, null!).SendSunAndLocation(SunPositionConverter.ToSunAndLocationSettings(sun), true);
        _renderer.GetDate(out var date);
        return SunPositionConverter.FromTimeData(date);
    }

    EmbeddedEltadorViewsProviderFactory ViewsFactory()
        => new(_host, new EmbeddedEltadorViewsSerializer(new EltadorViewsSerializer(new TypeNameResolver(new DummyExternalTypeRepositoryProvider()))), _log);

    [Fact]
    public void SunConversion_PlaceAndTimeRoundTripsThroughRenderer()
    {
        var sun = new PlaceAndTimeSunPosition { GeoLocation = { Latitude = 0.8, Longitude = -0.2 }, LocalTime = new(2024, 6, 1, 14, 30, 0, TimeSpan.FromHours(2)) };
        var back = Assert.IsType<PlaceAndTimeSunPosition>(SendAndReadBack(sun));
        Assert.Equal(0.8, back.GeoLocation.Latitude, 5);
        Assert.Equal(-0.2, back.GeoLocation.Longitude, 5);
        Assert.Equal(sun.LocalTime, back.LocalTime);
    }

    [Theory]
    [InlineData(200, 30)]
    [InlineData(10, 80)]
    [InlineData(350, -5)]
    public void SunConversion_ExplicitSunRoundTripsThroughRenderer(double azimuth, double altitude)
    {
        var back = Assert.IsType<CadSun>(SendAndReadBack(new CadSun { Azimuth = azimuth, Altitude = altitude }));
        Assert.Equal(azimuth, back.Azimuth, 3);
        Assert.Equal(altitude, back.Altitude, 3);
    }

    [Fact]
    public void SunConversion_ViewSunIgnoresVectorLength()
    {
        var sun = Assert.IsType<CadSun>(new ViewSunPosition { SunX = 3 }.ToCadSunPosition());
        Assert.Equal((90, 0), (sun.Azimuth, sun.Altitude));
    }

    [Fact]
    public async Task ViewsProvider_KeepsViewDataAndLeavesOtherObjectsOut()
    {
        var doc = _host.OpenDocument("d");
        var foreign = new DataObject(new(Guid.NewGuid(), ""), "{\"Name\":\"preset\",\"Payload\":{}}");
        await _host.ExecuteOperationsAsync(doc, new SetEmbeddedDataOperation { DataObject = foreign });
        var provider = ViewsFactory().CreateForDocument(doc);
        var (id, data) = provider.GetOrCreateEmbeddedData("v");
        data.Payload.SunPosition = new ViewSunPosition { SunZ = 1 };
        await provider.SetAsync(id, data);
        Assert.Equal("v", Assert.Single(provider.AllMetadata).Name);
        Assert.True(ViewsFactory().CreateForDocument(doc).TryGetViewData("v", out var read));
        Assert.Equal(("v", 1d), (read.ViewReference.Name, read.SunPosition.SunZ));
    }

    [Theory]
    [InlineData("EltadorView", 2)]
    [InlineData("Other", 1)]
    public void ViewsSerializer_RefusesUnknownTypeOrNewerVersion(string typeName, int version)
    {
        var serializer = new EltadorViewsSerializer(new TypeNameResolver(new DummyExternalTypeRepositoryProvider()));
        var json = serializer.Serialize(new EltadorViewData()).Replace("\"EltadorView\"", $"\"{typeName}\"").Replace("\"Version\":1", $"\"Version\":{version}");
        Assert.Throws<NotSupportedException>(() => serializer.Deserialize(json));
    }

    [Fact]
    public void ExportedView_FollowsViewportContextAndClearsWithIt()
    {
        var contexts = new ViewportContextProvider();
        var exported = new ExportedViewProvider(contexts);
        var doc = _host.OpenDocument("d");
        var view = _host.AddView(doc, "v");
        contexts.Context = new(doc, view);
        Assert.Equal((view, doc), (exported.ExportedView, exported.ExportedDocument));
        contexts.Context = null!;
        Assert.Null(exported.ExportedDocument);
    }
}
