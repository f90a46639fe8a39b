/*
 * Wires the application's services into an Autofac ContainerBuilder, so that a container built
 * from it can resolve them by interface or by concrete type. RegisterCommonTypes is the only
 * public entry point and is an extension method on ContainerBuilder. It adds the shared
 * registrations first, then calls the log collector, platform and dummy-type steps in that order.
 * Most types are registered SingleInstance, so every consumer in a container shares one instance.
 * Registrations without a lifetime call give each resolve a new object. On an OS other than
 * Windows or macOS the call throws PlatformNotSupportedException after the shared registrations
 * are already on the builder.
 */
using System;
using Autofac;
using Eltador.Assets;
using Eltador.Assets.Local;
using Eltador.AssetsModernApi;
using Eltador.Authentication;
using Eltador.Bim;
using Eltador.Collaboration;
using Eltador.ComputerStats;
using Eltador.Content;
using Eltador.CustomAssetEditor.Settings;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Legacy;
using Eltador.EltadorViews;
using Eltador.Execution;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.Hotkeys;
using Eltador.Network;
using Eltador.IO;
using Eltador.Interop.Win32;
using Eltador.Interop.OSX;
using Eltador.License;
using Eltador.Logging.Collection;
using Eltador.Materials.Library;
using Eltador.PromoCodes;
using Eltador.Progress;
using Eltador.Registry;
using Eltador.Renderer;
using Eltador.Renderer.Commands;
using Eltador.Renderer.Help;
using Eltador.Renderer.Input;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.Screenshot;
using Eltador.SiteContext;
using Eltador.SystemInformation;
using Eltador.Uploads;
using Eltador.ViewManagement;
using Eltador.VideoRecording;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using Eltador.UserAccounts;
using Eltador.Feedback;

namespace Eltador
{
	public static class Bootstrapper
	{
		/// <summary>
		/// Call this before builder.Build(), because registrations added after building never reach
		/// that container. When a service is registered more than once, Autofac resolves the last
		/// registration by default.
		/// </summary>
		public static void RegisterCommonTypes(this ContainerBuilder builder)
		{
			// SingleInstance means one logger for the whole container lifetime, created on the
			// first resolve and disposed with the container if it is disposable.
			builder.RegisterType<FileLogger>().As<ILogger>().SingleInstance();
			builder.RegisterType<FileSystemProvider>().As<IFileSystemProvider>().SingleInstance();
			builder.RegisterType<ApplicationDirectories>().As<IApplicationDirectories>().SingleInstance();
			builder.RegisterType<ProcessProvider>().As<IProcessProvider>().SingleInstance();

			// With As<> alone, Autofac no longer exposes the concrete type. AsSelf keeps
			// SettingsDataProvider resolvable both ways, and both names give the same singleton
			// because they come from one registration.
			builder.RegisterType<SettingsDataProvider>()
			       .As<ISettingsDataProvider>()
			       .AsSelf()
			       .SingleInstance();

			// These have no As call, so they can be resolved only by their concrete class.
			builder.RegisterType<ViewportContextProvider>().SingleInstance();
			builder.RegisterType<ViewportSnapshotProvider>().SingleInstance();
			builder.RegisterType<ViewportInformationProvider>()
			       .As<IViewportInformationProvider>()
			       .AsSelf()
			       .SingleInstance();

			// Only the interface is exposed, so asking the container for
			// CustomAssetSettingsManager itself fails to resolve.
			builder.RegisterType<CustomAssetSettingsManager>()
			       .As<ICustomAssetSettingsManager>()
			       .SingleInstance();

			builder.RegisterType<VisualSettingsManager>()
			       .SingleInstance();

			builder.RegisterType<SettingsImporterExporter>()
			       .SingleInstance();

			builder.RegisterType<ApiCaptureState>().As<IApiCaptureState>().SingleInstance();
			builder.RegisterType<VideoCaptureState>().SingleInstance();
			builder.RegisterType<BatchRenderingCaptureState>().SingleInstance();
			builder.RegisterType<PanoramaCaptureState>().SingleInstance();
			builder.RegisterType<ScreenshotCaptureState>().SingleInstance();
			builder.RegisterType<VraySceneExportState>().SingleInstance();

			// There is no lifetime call, so Autofac's default per-dependency lifetime applies and
			// each consumer of IRendererSettingsUpdater gets its own RendererSettingsSetter.
			builder.RegisterType<RendererSettingsSetter>().As<IRendererSettingsUpdater>();

			// Nothing resolves the handler: it is started with the container.
			builder.RegisterType<RendererSettingsHandler>().As<ISettingsOwner>().SingleInstance().AutoActivate();

			builder.RegisterType<EltadorCameraProjectionState>()
			       .As<IEltadorCameraProjectionState>()
			       .SingleInstance();

			builder.RegisterType<SunSettingsUpdater>()
			       .SingleInstance();

			// This is per dependency too, so each resolve builds a new copier.
			builder.RegisterType<FileToRendererCopier>();

			builder.RegisterType<RendererCameraObserver>()
			       .As<IRendererCameraObserver>()
			       .SingleInstance();

			builder.RegisterType<RendererCameraSetter>()
			       .As<IRendererCameraSetter>()
			       .SingleInstance();

			builder.RegisterType<RendererActiveDocumentObserver>()
			       .As<IRendererActiveDocumentObserver>()
			       .SingleInstance();

			// Unlike the registrations around it, this gives a new EltadorFileSystemProvider on
			// each resolve.
			builder.RegisterType<EltadorFileSystemProvider>()
			       .As<IEltadorFileSystemProvider>();

			builder.RegisterType<LegacySettingsImporter>()
			       .As<ILegacySettingsImporter>()
			       .SingleInstance();

			builder.RegisterType<SettingsConverter>()
			       .As<ISettingsConverter>()
			       .SingleInstance();

			builder.RegisterType<SettingsSanitizer>()
			       .As<ISettingsSanitizer>()
			       .SingleInstance();

			// Only the ISettingsProvider from Eltador.EltadorSettings.Legacy is bound here, by its
			// full name.
			builder.RegisterType<FileSystemSettingsProvider>()
			       .As<Eltador.EltadorSettings.Legacy.ISettingsProvider>()
			       .SingleInstance();

			builder.RegisterType<EmbeddedSettingsProviderFactory>()
			       .As<IEmbeddedSettingsProviderFactory>()
			       .SingleInstance();

			builder.RegisterType<EmbeddedSettingSerializer>()
			       .SingleInstance();

			builder.RegisterType<MiniMapState>().SingleInstance();

			builder.RegisterType<SafeFrameManager>()
			       .As<ISafeFrameManager>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<NavigationState>()
			       .As<INavigationState>()
			       .SingleInstance();

			builder.RegisterType<HmdState>()
			       .As<IHmdState>()
			       .SingleInstance();

			builder.RegisterType<CameraSyncState>()
			       .As<ICameraSyncState>()
			       .SingleInstance();

			builder.RegisterType<HelpPanelState>().SingleInstance();

			builder.RegisterType<KeyInputHandler>()
			       .SingleInstance();

			builder.RegisterType<InputDeviceHandler>()
			       .SingleInstance();

			// InstancePerDependency is also Autofac's default, so each resolve yields a new
			// helper.
			builder.RegisterType<HotKeySelectionHelper>()
			       .As<IHotKeySelectHelper>()
			       .InstancePerDependency();

			builder.RegisterType<DeletionQueue>()
			       .As<IDeletionQueue>()
			       .SingleInstance();

			builder.RegisterType<ImageLoader>()
			       .As<IImageLoader>()
			       .SingleInstance();

			builder.RegisterType<VideoTextureHandler>()
			       .As<IVideoTextureHandler>()
			       .SingleInstance();

			builder.RegisterType<WebProxyProvider>()
			       .As<IWebProxyProvider>()
			       .SingleInstance();

			builder.RegisterType<HttpProvider>()
			       .As<IHttpProvider>()
			       .SingleInstance();

			builder.RegisterType<ApplicationState>()
			       .As<IApplicationState>()
			       .SingleInstance();

			builder.RegisterType<BimModeState>()
			       .SingleInstance();

			builder.RegisterType<VideoEditorModeState>()
			       .SingleInstance();

			builder.RegisterType<ViewManagementModeState>()
			       .SingleInstance();

			builder.RegisterType<SiteContextModeState>()
			       .SingleInstance();

			builder.RegisterType<CollaborationModeState>()
			       .SingleInstance();

			builder.RegisterType<ViewExportHelper>().SingleInstance();
			builder.RegisterType<ViewExportManager>()
			       .As<IViewExportManager>()
			       .SingleInstance();

			builder.RegisterType<ExportedViewProvider>()
			       .As<IExportedViewProvider>()
			       .SingleInstance();

			builder.RegisterType<WorldInfoProvider>()
			       .As<IWorldInfoProvider>()
			       .SingleInstance();

			// This is per dependency, so each consumer receives a fresh ExportProgress.
			builder.RegisterType<ExportProgress>();

			builder.RegisterType<SelectionState>()
			       .As<ISelectionState>()
			       .SingleInstance();

			builder.RegisterType<EltadorViewDataManager>()
			       .As<IEltadorViewDataManager>()
			       .SingleInstance();

			builder.RegisterType<EmbeddedEltadorViewsProviderFactory>()
			       .As<IEmbeddedEltadorViewsProviderFactory>()
			       .SingleInstance();

			builder.RegisterType<EmbeddedEltadorViewsSerializer>()
			       .SingleInstance();

			builder.RegisterType<EltadorViewsSerializer>()
			       .As<IEltadorViewsSerializer>()
			       .SingleInstance();

			builder.RegisterType<TypeNameResolver>()
			       .As<ITypeNameResolver>()
			       .SingleInstance();

			builder.RegisterType<SiteContextState>()
			       .SingleInstance();

			builder.RegisterType<ScreenshotExecutor>()
			       .As<IScreenshotExecutor>()
			       .AsSelf()
			       .SingleInstance();

			// AsImplementedInterfaces exposes every interface the class implements, all backed by
			// one singleton, but not the concrete class itself.
			builder.RegisterType<ChaosAuthenticationManager>()
			       .AsImplementedInterfaces()
			       .SingleInstance();

			builder.RegisterType<ChaosOAuthProviders>()
			       .SingleInstance();

			// This is per dependency, so each consumer holds a separate OAuthTokenCache, and data
			// stored in one is not seen through another.
			builder.RegisterType<OAuthTokenCache>();

			builder.RegisterType<VideoPathFileManager>()
			       .SingleInstance();

			builder.RegisterType<VideoEditorGridlineManager>()
			       .SingleInstance();

			// Resolving IProgressInfo directly gives a new, container-built ProgressInfo each
			// time.
			builder.RegisterType<ProgressInfo>().As<IProgressInfo>();

			// This explicit Func registration takes precedence over Autofac's implicit Func<T>
			// factory. Each call of the returned delegate runs new ProgressInfo() outside the
			// container, so it uses the parameterless constructor, gets nothing injected and is
			// never disposed by the container.
			builder.Register<Func<IProgressInfo>>((_) => { return () => { return new ProgressInfo(); }; });

			builder.RegisterType<ComputerStatsInquirer>()
			       .As<ISystemInfoProvider>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<XmlProjectSettings>()
			       .As<IProjectSettings>()
			       .SingleInstance();

			builder.RegisterType<PromoCodeStorage>()
			       .As<IPromoCodeStorage>()
			       .SingleInstance();

			// The factory has no lifetime call, so it is rebuilt for each consumer.
			builder.RegisterType<LocalAssetSourceFactory>()
			       .As<ILocalAssetSourceFactory>();

			// There is no lifetime call here, so each resolve builds a new
			// LocalAssetDefinitionCache rather than sharing one.
			builder.RegisterType<LocalAssetDefinitionCache>();

			// These are nested types of AssetLibrarySourceState, registered as singletons in their
			// own right and resolvable only by concrete type.
			builder.RegisterType<AssetLibrarySourceState.LinkToRendererAssetInteractionController>()
			       .SingleInstance();

			builder.RegisterType<AssetLibrarySourceState.LinkToAssetPlacementController>()
			       .SingleInstance();

			// The interface and the concrete type resolve to the same instance because both come
			// from this one registration.
			builder.RegisterType<AssetLibrarySourceState>()
			       .As<IAssetLibrarySourceState>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<AssetPreviewController>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<AssetEnvironment>().SingleInstance();

			builder.RegisterType<FavoritesManager>()
			       .As<IFavoritesManager>()
			       .SingleInstance();

			builder.RegisterType<NewContentItemManager>()
			       .As<INewContentItemManager>()
			       .SingleInstance();

			// These are two separate singletons, so the local and offline indexes never share an
			// instance.
			builder.RegisterType<LocalAssetIndex>().SingleInstance();
			builder.RegisterType<OfflineAssetIndex>().SingleInstance();

			// Parsers and downloaders are per dependency, so no two consumers share one.
			builder.RegisterType<AssetDefinitionParser>();
			builder.RegisterType<AssetDownloader>();

			builder.RegisterType<AssetNameProvider>()
			       .As<IAssetNameProvider>()
			       .SingleInstance();

			builder.RegisterType<AssetComponentResolver>()
			       .As<IAssetComponentResolver>()
			       .SingleInstance();

			builder.RegisterType<ContentProviderProvider>()
			       .As<IContentProviderProvider>()
			       .SingleInstance();

			// Asset Providers
			builder.RegisterType<LocalAssetDefinitionQueryProvider>()
			       .As<IAssetDefinitionQueryProvider>();

			builder.RegisterType<LocalAssetDefinitionCache>()
			       .AsSelf();

			// This loader, the package loader and the file provider below have no lifetime call,
			// so each is built anew per resolve.
			builder.RegisterType<LocalAssetDefinitionLoader>()
			       .As<IAssetDefinitionLoader>();

			// The loader of the legacy offline library, over the OfflineAssetIndex.
			builder.RegisterType<FileSystemAssetDefinitionLoader>();

			builder.RegisterType<LocalAssetPackageLoader>()
			       .As<IAssetPackageLoader>();

			// It can be resolved as itself or as IAssetFileProvider, but being per dependency, the
			// two resolves give different objects.
			builder.RegisterType<LocalAssetFileProvider>()
			       .AsSelf()
			       .As<IAssetFileProvider>();

			// As a singleton, the concrete type and IFileSystemCategoryProvider resolve to the
			// same object.
			builder.RegisterType<LocalCategoryProvider>()
			       .AsSelf()
			       .As<IFileSystemCategoryProvider>()
			       .SingleInstance();

			// One registration with several As calls, so the three services share one instance.
			builder.RegisterType<AssetQueryExecutor>()
			       .As<ICategoryQueryExecutor>()
			       .As<IAssetQueryExecutor>()
			       .As<IOfflineAssetMemoryCache>()
			       .SingleInstance();

			// Three service names share one singleton, so code holding IAssetRendererDataProvider
			// and code holding IAssetRendererDefinitionProvider see the same state.
			builder.RegisterType<AssetRendererDataProvider>()
			       .AsSelf()
			       .As<IAssetRendererDataProvider>()
			       .As<IAssetRendererDefinitionProvider>()
			       .SingleInstance();

			builder.RegisterType<EltadorViewIdManager>()
			       .SingleInstance();

			builder.RegisterType<RendererAssetWorldState>()
			       .AsSelf()
			       .As<IRendererAssetWorldState>()
			       .SingleInstance();

			builder.RegisterType<AssetLibraryModeState>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<AssetLoader>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<EltadorMaterialCollection>()
			       .As<IEltadorMaterialCollection>()
			       .SingleInstance();

			// AsSelf alone equals a plain RegisterType, so both of these are per dependency.
			builder.RegisterType<MaterialEnvironment>().AsSelf();
			builder.RegisterType<ZipArchiveExtractor>().AsSelf();

			builder.RegisterType<EltadorWindowCaptionManager>()
			       .As<IEltadorWindowCaptionManager>()
			       .SingleInstance();

			// Both of these are per dependency, so each resolve creates a new UserDataProvider and
			// a new token provider.
			builder.RegisterType<UserDataProvider>()
			       .As<IUserDataProvider>();

			builder.RegisterType<UserAccountAuthenticationTokenProvider>()
			       .As<IAuthenticationTokenProvider>();

			builder.RegisterType<StandaloneExportState>().SingleInstance();

			builder.RegisterType<UserAccountStateProvider>()
			       .SingleInstance();

			// Both the interface and the concrete class lead to the one shared LiveUpdatesState.
			builder.RegisterType<LiveUpdatesState>()
			       .As<ILiveUpdatesState>()
			       .AsSelf()
			       .SingleInstance();

			builder.RegisterType<ThumbnailCreator>().SingleInstance();
			builder.RegisterType<CustomAssetEditorController>().SingleInstance();

			// These are open generic registrations: Autofac closes EltadorUiCommand<T> for
			// whatever T is requested and builds a new instance per resolve, since no lifetime is
			// given.
			builder.RegisterGeneric(typeof(EltadorUiCommand<>));
			builder.RegisterGeneric(typeof(EltadorUiAsyncCommand<>));

			// Collectors are registered before the platform types. On an unsupported OS the throw
			// happens here, before any platform type is added.
			RegisterLogFileCollectors( builder );
			// This runs only if the collector step did not throw, so the platform-specific types
			// are never added on an unsupported OS.
			RegisterPlatformSpecificTypes( builder );
			RegisterDummyTypes( builder );
		}

		/// <summary>
		/// It is written as an extension method but is called as a plain static method above. The
		/// collector is added before the OS check, so it is already on the builder on every OS.
		/// </summary>
		private static void RegisterLogFileCollectors(this ContainerBuilder builder)
		{
			// Consumers can receive it in an IEnumerable<ILogFileCollector> together with any
			// other registrations of that interface.
			builder.RegisterType<CustomAssetEditorLogFileCollector>()
			       .As<ILogFileCollector>()
			       .SingleInstance();

			// This fails the whole registration on any OS but Windows and macOS rather than leaving
			// the log collection partly wired.
			if (!OperatingSystem.IsWindows() && !OperatingSystem.IsMacOS())
			{
				// The exception propagates out of RegisterCommonTypes, so
				// RegisterPlatformSpecificTypes and RegisterDummyTypes never run.
				throw new PlatformNotSupportedException();
			}
		}

		/// <summary>
		/// Exactly one branch runs. Windows adds system information, registry and clipboard
		/// services, macOS adds system information and clipboard, and any other OS throws.
		/// Consumers of ISystemInformationProvider and ISafeClipboard get the current OS's
		/// implementation without checking the OS themselves.
		/// </summary>
		private static void RegisterPlatformSpecificTypes(this ContainerBuilder builder)
		{
			// IRegistryProvider is registered only on Windows. On macOS, resolving it fails.
			if (OperatingSystem.IsWindows())
			{
				// ISystemInformationProvider is a different service from ISystemInfoProvider,
				// which ComputerStatsInquirer serves above.
				builder.RegisterType<WindowsSystemInformationProvider>()
				       .As<ISystemInformationProvider>()
				       .SingleInstance();

				builder.RegisterType<NativeRegistryProvider>()
				       .As<IRegistryProvider>()
				       .SingleInstance();

				builder.RegisterType<SafeWindowsClipboard>()
				       .As<ISafeClipboard>()
				       .SingleInstance();
			}
			else if (OperatingSystem.IsMacOS())
			{
				builder.RegisterType<MacOsSystemInformationProvider>()
				       .As<ISystemInformationProvider>()
				       .SingleInstance();

				builder.RegisterType<SafeMacClipboard>()
				       .As<ISafeClipboard>()
				       .SingleInstance();
			}
			else
			{
				// This method is called after RegisterLogFileCollectors, which throws first on the
				// same condition, so this branch matters only if that call order changes.
				throw new PlatformNotSupportedException();
			}
		}

		/// <summary>
		/// It adds DummyExternalTypeRepositoryProvider, per dependency, as the
		/// IExternalTypeRepositoryProvider. Because it runs last, this happens only when the OS
		/// checks passed.
		/// </summary>
		private static void RegisterDummyTypes(this ContainerBuilder builder)
		{
			builder.RegisterType<DummyExternalTypeRepositoryProvider>()
			       .As<IExternalTypeRepositoryProvider>();
		}
	}
}
