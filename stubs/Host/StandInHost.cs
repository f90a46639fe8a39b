// Stand-in for the program that loads the add-in: builds the module's container as it does, over the CAD host, renderer, licence, sign-in and asset service stand-ins.
using Autofac;
using Eltador.Account.Authentication;
using Eltador.AssetDeployment2;
using Eltador.Assets;
using Eltador.Assets.Placement;
using Eltador.Cad;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorViews;
using Eltador.License;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.SystemInformation;
using Eltador.UserAccount.Client;
using Eltador.UserAccounts;
using Eltador.VideoRecording;
using Eltador.WorldTransfer;

namespace Eltador.Stubs.Host;

public sealed class StandInHost : IDisposable
{
	public InMemoryCadHost Cad { get; } = new();

	public StandInRenderer Renderer { get; } = new();

	/// <summary>Gets the licence client; it holds no licence until a test grants one.</summary>
	public StandInLicenseClient License { get; } = new();

	private const string ClientSecret = "YOUR_PRODUCTION_CLIENT_SECRET";

	public LoopbackOAuthServer SignIn { get; } = new("YOUR_CLIENT_ID", ClientSecret);

	public AssetDeploymentService AssetService { get; } = new();

	/// <summary>
	/// Registers the host's services, calls <see cref="Bootstrapper.RegisterCommonTypes"/> and, on an OS the
	/// module has no platform services for, registers their stand-ins. <paramref name="configure"/> runs last,
	/// so a test may replace a registration (e.g. the application directories).
	/// </summary>
	public IContainer Build(Action<ContainerBuilder>? configure = null)
	{
		var builder = new ContainerBuilder();
		builder.RegisterInstance(Cad).AsImplementedInterfaces().AsSelf();
		builder.RegisterInstance(Renderer).AsImplementedInterfaces().AsSelf();
		builder.RegisterInstance(License).AsImplementedInterfaces().AsSelf();
		builder.RegisterInstance(SignIn);
		// Both sign-in environments go to the loopback server.
		var signedIn = SignIn.Host + "/login/success/";
		builder.RegisterInstance(new ChaosOAuthProviders.Servers(SignIn.Host, ClientSecret, signedIn, SignIn.Host, ClientSecret, signedIn));
		builder.RegisterType<StandInUserAccountClient>().As<IUserAccountClient>().SingleInstance();
		builder.RegisterInstance(AssetService);
		builder.RegisterInstance(new FixedCultureLanguagesProvider("en-US")).As<ILanguagesProvider>();
		builder.RegisterType<StandInShutdownManager>().As<IShutdownManager>().AsSelf().SingleInstance();
		builder.RegisterType<StandInVideoEditor>().As<IVideoEditor>().AsSelf().SingleInstance();
		builder.RegisterType<StandInAssetMouseState>().As<IAssetMouseState>().AsSelf().SingleInstance();
		builder.RegisterType<StandInAssetPlacementController>().As<IAssetPlacementController>().AsSelf().SingleInstance();
		builder.RegisterType<StandInRendererAssetInteractionController>().As<IRendererAssetInteractionController>().AsSelf().SingleInstance();
		try
		{
			builder.RegisterCommonTypes();
		}
		catch (PlatformNotSupportedException)
		{
			builder.RegisterType<StandInSystemInformationProvider>().As<ISystemInformationProvider>().AsSelf().SingleInstance();
			builder.RegisterType<StandInClipboard>().As<ISafeClipboard>().AsSelf().SingleInstance();
			// What RegisterCommonTypes registers after its platform check.
			builder.RegisterType<DummyExternalTypeRepositoryProvider>().As<IExternalTypeRepositoryProvider>();
		}

		configure?.Invoke(builder);
		var container = builder.Build();
		// The CAD program reports its active viewport; the loading program hands it to the module.
		var contexts = container.Resolve<ViewportContextProvider>();
		Cad.ViewportContextChanged += (_, _) => contexts.Context = Cad.ViewportContext!;
		// The in-memory CAD program sends world deltas, so live updates are possible.
		container.Resolve<LiveUpdatesState>().AreLiveUpdateChangesPossible = true;
		// While the renderer runs, the loading program reports its viewport's aspect ratio.
		var viewport = container.Resolve<ViewportInformationProvider>();
		void ReportAspectRatio(EltadorAPI.CameraParams _) { Renderer.GetCamera(out var camera); viewport.AspectRatio = camera.Resolution.y > 0 ? camera.Resolution.x / (double)camera.Resolution.y : null; }
		Renderer.EltadorStarted += (_, _) => { ReportAspectRatio(default); Renderer.SubscribeToCameraChanged(ReportAspectRatio, out _); };
		Renderer.EltadorStopped += (_, _) => viewport.AspectRatio = null;
		// Constructing the links is what links the source state to the controllers.
		container.Resolve<AssetLibrarySourceState.LinkToRendererAssetInteractionController>();
		container.Resolve<AssetLibrarySourceState.LinkToAssetPlacementController>();
		return container;
	}

	public void Dispose()
	{
		SignIn.Dispose();
		AssetService.Dispose();
	}
}
