// The loading program's part, and no more: builds the module's container through the stand-in host,
// opens a document in the stand-in CAD program, starts the stand-in renderer and switches a GUI mode.
using Autofac;
using Avalonia.Threading;
using Eltador;
using Eltador.Stubs.Host;

using var host = new StandInHost();
using var container = host.Build();
Console.WriteLine($"Module started: {container.ComponentRegistry.Registrations.Count()} registrations.");

var app = container.Resolve<IApplicationState>();
host.Renderer.Start();
var document = host.Cad.OpenDocument("Example");
host.Cad.ViewportContext = new(document, host.Cad.AddView(document, "Front"));
Dispatcher.UIThread.RunJobs();
Console.WriteLine($"Document '{document.Name}' open, renderer running, GUI mode {app.GuiMode}.");

foreach (var mode in new[] { GuiMode.ViewManagement, GuiMode.Default })
{
	var entered = await app.TryEnterGuiModeAsync(mode);
	Console.WriteLine($"Enter {mode}: {(entered ? "done" : "refused")}, GUI mode {app.GuiMode}.");
}

return app.GuiMode == GuiMode.Default ? 0 : 1;
