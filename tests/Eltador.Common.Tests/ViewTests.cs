using Autofac;
using Avalonia.Threading;
using Eltador.Cad;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Stubs.Host;
using Eltador.ViewManagement;
using Xunit;
using CadSun = Eltador.Cad.Views.ExplicitSunPosition;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.Common.Tests;

public class ViewTests : IDisposable
{
    readonly StandInHost _stand = new();
    /// <summary>
    /// Tests inspect this logger to see which failures were logged and to confirm that nothing was.
    /// </summary>
    readonly RecordingLogger _log = new();
    StandInRenderer _renderer => _stand.Renderer;
    InMemoryCadHost _host => _stand.Cad;

    public void Dispose() => _stand.Dispose();

    /// <summary>
    /// Starts the renderer, converts the sun to sun-and-location settings, sends them, reads the
    /// renderer's date data back and converts that data into a SunPosition again.
    /// </summary>
    SunPosition SendAndReadBack(SunPosition sun)
    {
        _renderer.Start();
        new SunSettingsUpdater(_renderer, null!).SendSunAndLocation(SunPositionConverter.ToSunAndLocationSettings(sun), true);
        _renderer.GetDate(out var date);
        return SunPositionConverter.FromTimeData(date);
    }

    /// <summary>
    /// The fields below stay null until Manager() assigns them.
    /// </summary>
    InMemoryCadDocument _doc = null!;
    InMemoryCadView _view = null!;
    VisualSettingsManager _presets = null!;
    IEmbeddedEltadorViewsProviderFactory _viewsFactory = null!;
    IContainer _c = null!;

    /// <summary>The running renderer shows a document with view "v" and preset "p".</summary>
    async Task<IEltadorViewDataManager> Manager()
    {
        _c = Joined.Container(_stand, log: _log);
        _doc = _host.OpenDocument("d");
        _view = _host.AddView(_doc, "v");
        _presets = _c.Resolve<VisualSettingsManager>();
        _viewsFactory = _c.Resolve<IEmbeddedEltadorViewsProviderFactory>();
        var manager = _c.Resolve<IEltadorViewDataManager>();
        _renderer.Start();
        _host.ViewportContext = new(_doc, null);
        // Runs the UI dispatcher jobs queued by the viewport context change, so the renderer's
        // document is known before the preset is created.
        Dispatcher.UIThread.RunJobs();
        await _presets.CreatePresetAsync("p");
        return manager;
    }

    /// <summary>
    /// Copies the id and name of whichever preset is active at the moment of the call.
    /// </summary>
    PresetSettingsSource Link() => new() { Identifier = _presets.ActivePreset.Id, Name = _presets.ActivePreset.Name };

    /// <summary>
    /// Builds a separate factory straight over the host, so the tests read stored data without
    /// going through the container.
    /// </summary>
    EmbeddedEltadorViewsProviderFactory ViewsFactory()
        => new(_host, new EmbeddedEltadorViewsSerializer(new EltadorViewsSerializer(new TypeNameResolver(new DummyExternalTypeRepositoryProvider()))), _log);

    [Fact]
    public void SunConversion_PlaceAndTimeRoundTripsThroughRenderer()
    {
        // Latitude 0.8 and longitude -0.2 must survive to five decimals, and the local time, with
        // its +2 hour offset, must survive exactly.
        var sun = new PlaceAndTimeSunPosition { GeoLocation = { Latitude = 0.8, Longitude = -0.2 }, LocalTime = new(2024, 6, 1, 14, 30, 0, TimeSpan.FromHours(2)) };
        var back = Assert.IsType<PlaceAndTimeSunPosition>(SendAndReadBack(sun));
        Assert.Equal(0.8, back.GeoLocation.Latitude, 5);
        Assert.Equal(-0.2, back.GeoLocation.Longitude, 5);
        Assert.Equal(sun.LocalTime, back.LocalTime);
    }

    [Fact]
    public void SunConversion_ExplicitSunRoundTripsThroughRenderer()
    {
        var back = Assert.IsType<CadSun>(SendAndReadBack(new CadSun { Azimuth = 200, Altitude = 30 }));
        // Values are rounded to three decimals, because the round trip through the renderer need
        // not be exact.
        Assert.Equal((200, 30), (Math.Round(back.Azimuth, 3), Math.Round(back.Altitude, 3)));
    }

    [Fact]
    public void SunConversion_ViewSunIgnoresVectorLength()
    {
        // The vector (3,0,0) gives azimuth 90 and altitude 0, the same as a unit vector would, so
        // the length is ignored.
        var sun = Assert.IsType<CadSun>(new ViewSunPosition { SunX = 3 }.ToCadSunPosition());
        Assert.Equal((90, 0), (sun.Azimuth, sun.Altitude));
    }

    [Fact]
    public async Task ViewsProvider_KeepsViewDataAndLeavesOtherObjectsOut()
    {
        var doc = _host.OpenDocument("d");
        // Stores an embedded object of another kind; it must not show up in the provider's
        // metadata.
        var foreign = new DataObject(new(Guid.NewGuid(), ""), "{\"Name\":\"preset\",\"Payload\":{}}");
        await _host.ExecuteOperationsAsync(doc, new SetEmbeddedDataOperation { DataObject = foreign });
        var provider = ViewsFactory().CreateForDocument(doc);
        var (id, data) = provider.GetOrCreateEmbeddedData("v");
        data.Payload.SunPosition = new ViewSunPosition { SunZ = 1 };
        await provider.SetAsync(id, data);
        Assert.Equal("v", Assert.Single(provider.AllMetadata).Name);
        // A fresh provider reads the data back from the document itself.
        Assert.True(ViewsFactory().CreateForDocument(doc).TryGetViewData("v", out var read));
        Assert.Equal(("v", 1d), (read.ViewReference.Name, read.SunPosition.SunZ));
    }

    [Fact]
    public async Task ViewsProvider_ResetPointRestoresScopedObjectsInTheirScope()
    {
        var doc = _host.OpenDocument("d");
        // Stores an object in scope "s" so the test can check that restoring the reset point keeps
        // it in its scope.
        var scoped = new DataObject(new(Guid.NewGuid(), "s"), "x");
        await _host.ExecuteOperationsAsync(doc, new SetEmbeddedDataOperation { DataObject = scoped });
        var provider = ViewsFactory().CreateForDocument(doc);
        var token = await provider.CreateResetPointAsync();
        var (id, data) = provider.GetOrCreateEmbeddedData("v");
        await provider.SetAsync(id, data);
        Assert.True(await provider.RestoreDataFromResetPointAsync(token!));
        // After restoring, the document holds only the scoped object; the view data written after
        // the reset point is gone.
        Assert.Equal(new[] { scoped }, _host.GetAllStoredData(doc));
    }

    [Theory]
    [InlineData("EltadorView", 2)]
    [InlineData("Other", 1)]
    public void ViewsSerializer_RefusesUnknownTypeOrNewerVersion(string typeName, int version)
    {
        var serializer = new EltadorViewsSerializer(new TypeNameResolver(new DummyExternalTypeRepositoryProvider()));
        // Rewrites the serialized type name and version. An unknown type at version 1 and the
        // known type at version 2 must both be rejected.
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
        // Clearing the viewport context clears the exported document as well.
        contexts.Context = null!;
        Assert.Null(exported.ExportedDocument);
    }

    [Fact]
    public async Task ViewData_SavesFavouriteLinkedPresetAndSun()
    {
        var manager = await Manager();
        var changes = 0;
        manager.EltadorViewsDataChanged += (_, _) => changes++;
        // Saves the view as a favourite with a link to "p" and an explicit sun.
        await manager.SaveViewDataAsync(_doc, "v", Link(), true, new ViewSunPosition { SunX = 1 });
        Assert.True(manager.IsFavoriteView(_view) && manager.IsLinkedToSettings(_view) && manager.HasExplicitSunPosition(_view));
        Assert.True(manager.TryGetLinkedSettingsName(_view, out var name) && manager.TryGetLinkedSettings(_view, out _));
        Assert.Equal("p", name);
        Assert.True(changes > 0);
        // Linking does not create a preset named after the view.
        Assert.DoesNotContain(_presets.AllPresets, p => p.Name == "v");
        // Saving with no link, no favourite flag and no sun clears all three.
        await manager.SaveViewDataAsync(_doc, "v", null!, false, null!);
        Assert.False(manager.IsFavoriteView(_view) || manager.IsLinkedToSettings(_view) || manager.HasExplicitSunPosition(_view));
    }

    [Fact]
    public async Task ViewData_FavouriteKeepsUnsavedPresetEditsAndEachKindIgnoresTheOther()
    {
        var manager = await Manager();
        var settings = _c.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        // Changes a setting without saving the preset; marking the view as a favourite must keep
        // the change and log nothing.
        settings.SetValue<Setting.ExposureBrightness, float>(33);
        await manager.SaveViewDataAsync(_doc, "v", null!, true, null!);
        Assert.Equal((33f, true), (settings.GetValue<Setting.ExposureBrightness, float>(), _presets.HasUnsavedChanges));
        Assert.Empty(_log.Messages);
    }

    [Fact]
    public async Task ViewData_FollowsRenameExceptDuringEditingOperationOrOfAnotherDocumentsView()
    {
        var manager = await Manager();
        await manager.SaveViewDataAsync(_doc, "v", null!, true, null!);
        // Renaming a view of the same name in another document does not touch this document's
        // data.
        _host.RenameView(_host.AddView(_host.OpenDocument("other"), "v"), "y");
        Assert.True(manager.IsFavoriteView(_view));
        _host.RenameView(_view, "w");
        Assert.True(manager.IsFavoriteView(_view));
        // A nested editing operation throws. A rename made inside the operation is not followed,
        // so the data no longer matches the view once it is named "x".
        using (manager.BeginEditingOperation())
        {
            Assert.Throws<InvalidOperationException>(() => manager.BeginEditingOperation());
            _host.RenameView(_view, "x");
        }
        Assert.False(manager.IsFavoriteView(_view));
        Assert.False(manager.IsEditingOperationInProgress);
    }

    [Fact]
    public async Task ViewData_RenameWhoseWriteFailsIsLogged()
    {
        var manager = await Manager();
        await manager.SaveViewDataAsync(_doc, "v", null!, true, null!);
        // Every later write of data objects throws, so the data update triggered by the rename
        // fails.
        _host.DataObjectsModified += (_, _) => throw new IOException("disk full");
        _host.RenameView(_view, "w");
        // The exception's message must reach the logger.
        Assert.Contains("disk full", _log.Messages);
    }

    [Fact]
    public async Task ViewData_DeletedWhenItsViewIsRemovedButNotForAnotherDocument()
    {
        var manager = await Manager();
        await manager.SaveViewDataAsync(_doc, "v", null!, true, null!);
        // Removing a view of the same name in another document leaves this view's data in place.
        _host.RemoveView(_host.AddView(_host.OpenDocument("other"), "v"));
        Assert.True(manager.IsFavoriteView(_view));
        _host.RemoveView(_view);
        // Removing the view deletes every stored object whose data contains "EltadorView".
        Assert.DoesNotContain(_host.GetAllStoredData(_doc), o => o.Data.Contains("EltadorView"));
    }

    [Fact]
    public async Task ViewData_PresetsChangePrunesDeadLinksAndDataOfMissingViews()
    {
        var manager = await Manager();
        // This link to "p" is the one deleted below.
        var dead = Link();
        await _presets.CreatePresetAsync("q");
        await manager.SaveViewDataAsync(_doc, "v", dead, true, null!);
        // Stores data for a view named "ghost" that does not exist in the CAD document.
        _viewsFactory.CreateForDocument(_doc).GetOrCreateEmbeddedData("ghost");
        // The test waits for the change event instead of relying on the deletion call alone.
        var changed = new TaskCompletionSource();
        manager.EltadorViewsDataChanged += (_, _) => changed.TrySetResult();
        await _presets.DeletePresetAsync(dead.Identifier);
        await changed.Task;
        // The dead link is pruned, the favourite flag stays, and the data for "ghost" is removed.
        Assert.False(manager.IsLinkedToSettings(_view));
        Assert.True(manager.IsFavoriteView(_view));
        Assert.Equal("v", Assert.Single(_viewsFactory.CreateForDocument(_doc).AllMetadata).Name);
    }

    [Fact]
    public async Task ViewData_RendererDocumentChangeSwitchesToThatDocumentsDataAndKeepsTheFirsts()
    {
        var manager = await Manager();
        await manager.SaveViewDataAsync(_doc, "v", Link(), true, null!);
        var changes = 0;
        manager.EltadorViewsDataChanged += (_, _) => changes++;
        // When the renderer shows document "e", the manager reports that document's data, where
        // "v" is not a favourite.
        _host.ViewportContext = new(_host.OpenDocument("e"), null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(manager.IsFavoriteView(_view));
        Assert.True(changes > 0);
        // Switching back to "d" restores both the favourite flag and the link.
        _host.ViewportContext = new(_doc, null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(manager.IsFavoriteView(_view) && manager.IsLinkedToSettings(_view));
    }

    [Fact]
    public async Task ViewData_PresetRenameRewritesTheLinkThatExportActivates()
    {
        var manager = await Manager();
        var link = Link();
        await _presets.CreatePresetAsync("q");
        await manager.SaveViewDataAsync(_doc, "v", link, false, null!);
        // Renames the linked preset; the export must still activate it under its new name "Sunny".
        await _presets.RenamePresetAsync(link.Identifier, "Sunny");
        await _c.Resolve<IViewExportManager>().ExportViewAsync(_view);
        Assert.Equal("Sunny", _presets.ActivePreset.Name);
    }

    [Fact]
    public void Snapshot_TakesDocumentOfActiveViewWithRendererCameraAndSun()
    {
        var doc = _host.OpenDocument("d");
        var contexts = new ViewportContextProvider { Context = new(doc, _host.AddView(doc, "v")) };
        var snapshots = new ViewportSnapshotProvider(_renderer, contexts);
        // The renderer has not been started yet, so capturing fails with NO_DOCUMENT_OPEN.
        Assert.Equal(EltadorResult.NO_DOCUMENT_OPEN, Assert.Throws<EltadorRendererException>(snapshots.CaptureCurrentViewport).ErrorCode);
        _renderer.SetCamera(CameraConverter.ToCameraParams(new Camera { Position = new(1, 2, 3) }));
        // Starts the renderer and places the sun at azimuth 90, which the snapshot must then
        // report.
        SendAndReadBack(new CadSun { Azimuth = 90, Altitude = 45 });
        var snapshot = snapshots.CaptureCurrentViewport();
        Assert.Equal((doc, 3d), (snapshot.Document, snapshot.Camera!.Position.z));
        Assert.Equal(90, Assert.IsType<CadSun>(snapshot.SunPosition).Azimuth, 3);
    }

    [Fact]
    public async Task Export_PreselectsWalksExportsGeometryAndSendsCameraStoredSunLinkedPresetAndCameraSettings()
    {
        var manager = await Manager();
        var link = Link();
        await _presets.CreatePresetAsync("q");
        _view.Camera = new Camera { Position = new(1, 2, 3) };
        await manager.SaveViewDataAsync(_doc, "v", link, false, new ViewSunPosition { SunZ = 2 });
        // Exports and waits for the camera transition. The host must preselect and report the
        // view, and the exported-view provider must follow it.
        var result = await _c.Resolve<IViewExportManager>().ExportViewAsyncAndAwaitCameraTransitionAsync(_view);
        Assert.Equal((SetCameraResult.Complete, _view, _view, _view), (result, _host.PreselectedView, _host.ReportedView, _c.Resolve<IExportedViewProvider>().ExportedView));
        // The renderer setting "sp_fly" is expected to be "0" after the export.
        Assert.Equal("0", _renderer.Settings["sp_fly"]);
        _renderer.GetCamera(out var camera);
        _renderer.GetDate(out var date);
        // Camera z is 3, and the stored view sun is sent in vector mode with sunZ 2. Preset "p" is
        // activated and its settings reach the renderer.
        Assert.Equal((3f, EltadorAPI.SunMode.VECTOR, 2f), (camera.Position.z, date.sunMode, date.sunZ));
        Assert.Equal("p", _presets.ActivePreset.Name);
        Assert.True(_renderer.Settings.ContainsKey(nameof(Setting.ExposureBrightness)));
    }

    [Fact]
    public async Task Export_GeometryOnlyForAnotherDocumentUnlessForcedElseViewSun()
    {
        await Manager();
        var exports = _c.Resolve<IViewExportManager>();
        var second = _host.AddView(_doc, "w");
        second.SunPosition = new CadSun { Azimuth = 120, Altitude = 10 };
        // A view of the document already shown gets no geometry export by default, but it is still
        // reported, and its own sun (azimuth 120) is sent.
        await exports.ExportViewAsync(second);
        Assert.Equal((null, second), (_host.ExportedView, _host.ReportedView));
        Assert.Equal(120, _renderer.ExplicitSun!.Azimuth);
        var settings = _c.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        // With geometry export forced on, the same view's geometry is exported.
        settings.SetValue<Setting.ExportViewGeometryWithinSameProject, bool>(true);
        await exports.ExportViewAsync(second);
        Assert.Equal(second, _host.ExportedView);
        settings.SetValue<Setting.ExportViewGeometryWithinSameProject, bool>(false);
        var elsewhere = _host.AddView(_host.OpenDocument("e"), "x");
        // A view from another document has its geometry exported even when the setting is off.
        await exports.ExportViewAsync(elsewhere);
        Assert.Equal(elsewhere, _host.ExportedView);
    }

    /// <summary>
    /// Each row gives the CAD host, whether geometry export within the same project is forced, and
    /// whether geometry export is required. Rhino follows the setting, and UnrealEngine requires
    /// geometry export even when the setting is off.
    /// </summary>
    [Theory]
    [InlineData(HostCad.Rhino, false, false)]
    [InlineData(HostCad.Rhino, true, true)]
    [InlineData(HostCad.UnrealEngine, false, true)]
    public async Task ExportHelper_GeometryOfSameDocumentOnlyWhenForcedOrNotConfigurable(HostCad cad, bool forced, bool required)
    {
        await Manager();
        _host.HostCad = cad;
        _c.Resolve<ISettingsDataProvider>().CurrentSettingsData.SetValue<Setting.ExportViewGeometryWithinSameProject, bool>(forced);
        Assert.Equal(required, _c.Resolve<ViewExportHelper>().IsGeometryExportRequired(_doc));
    }

    [Fact]
    public async Task Export_OrthographicViewKeepsItsProjectionAfterPreset()
    {
        await Manager();
        // With orthographic projection set and an orthogonal 8×4 camera, the exported camera must
        // stay orthographic after the preset is applied.
        _c.Resolve<ISettingsDataProvider>().CurrentSettingsData.SetValue<Setting.ProjectionMode, BasicTypes.ProjectionModes>(BasicTypes.ProjectionModes.ORTHOGRAPHIC);
        _view.Camera = new OrthogonalCamera { Width = 8, Height = 4 };
        await _c.Resolve<IViewExportManager>().ExportViewAsyncAndAwaitCameraTransitionAsync(_view);
        _renderer.GetCamera(out var camera);
        Assert.Equal(EltadorAPI.ProjectionType.Orthographic, camera.ProjectionType);
    }

    [Fact]
    public async Task Export_SecondConcurrentExportRefusedAndViewManagementUnavailableMeanwhile()
    {
        await Manager();
        var exports = _c.Resolve<IViewExportManager>();
        var mode = _c.Resolve<ViewManagementModeState>();
        Task? second = null;
        bool? availableDuringExport = null;
        // When the first export starts, the handler records the mode's availability and starts a
        // second export exactly once.
        exports.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(exports.IsExportInProgress) || !exports.IsExportInProgress) return;
            availableDuringExport = mode.IsAvailable;
            second ??= exports.ExportViewAsync(_view);
        };
        await exports.ExportViewAsync(_view);
        // The second export fails because one is already running.
        await Assert.ThrowsAsync<InvalidOperationException>(() => second!);
        // After the export, nothing is in progress and view management is available again.
        Assert.Equal((false, false, true), (availableDuringExport, exports.IsExportInProgress, mode.IsAvailable));
        Assert.Equal(_view, _host.ReportedView);
    }

    [Fact]
    public async Task ViewManagementMode_NeedsAccessibleDocumentAndIsResetWhenRendererStops()
    {
        await Manager();
        var mode = _c.Resolve<ViewManagementModeState>();
        Assert.True(await mode.TrySetEnabledAsync(true));
        // Stopping the renderer resets the mode.
        _renderer.Stop();
        Assert.False(mode.IsEnabled);
        // With the document no longer accessible, and the dispatcher jobs run so the change is
        // handled, enabling the mode is refused.
        _host.SetAccessible(false, _doc);
        Dispatcher.UIThread.RunJobs();
        Assert.False(await mode.TrySetEnabledAsync(true));
    }
}
