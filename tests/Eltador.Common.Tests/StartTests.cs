using Xunit;
using Autofac;
using Autofac.Core;
using Autofac.Core.Lifetime;
using Eltador.AssetsModernApi;
using Eltador.Stubs.Host;

namespace Eltador.Common.Tests;

public class StartTests : TempDirTest
{
    readonly StandInHost _host = new();

    IContainer Build() => _host.Build(b =>
    {
        b.RegisterInstance(new TestDirectories(Dir)).As<IApplicationDirectories>();
        b.RegisterInstance(new RecordingLogger()).As<ILogger>();
    });

    [Fact]
    public void Every_registered_service_resolves_and_singletons_are_single()
    {
        using var container = Build();
        var failures = new List<string>();
        foreach (var registration in container.ComponentRegistry.Registrations)
            foreach (var service in registration.Services.OfType<IServiceWithType>())
            {
                if (service.ServiceType.ContainsGenericParameters) continue;
                try
                {
                    var first = container.ResolveService((Service)service);
                    if (registration.Sharing == InstanceSharing.Shared && !ReferenceEquals(first, container.ResolveService((Service)service)))
                        failures.Add($"{service}: not single");
                }
                catch (Exception e) { failures.Add($"{service}: {e.GetBaseException().Message}"); }
            }
        Assert.Empty(failures);
        Assert.Same(container.Resolve<IAssetQueryExecutor>(), container.Resolve<ICategoryQueryExecutor>());
        Assert.Same(container.Resolve<IAssetQueryExecutor>(), container.Resolve<IOfflineAssetMemoryCache>());
    }
}
