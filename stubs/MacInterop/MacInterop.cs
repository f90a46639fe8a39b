// Stand-in for the macOS interop (sysctl values by name, Metal devices): answers from what the host or a test sets.
namespace Eltador.MacInterop;

public static class Sysctl
{
	/// <summary>The kernel's values by sysctl name, e.g. "hw.memsize".</summary>
	public static Dictionary<string, object> Values { get; } = new();

	public static ulong? MemSize => Get<ulong>("hw.memsize");
	public static string? OsProductVersion => Values.GetValueOrDefault("kern.osproductversion") as string;
	public static string? CpuVendor => Values.GetValueOrDefault("machdep.cpu.vendor") as string;
	public static string? CpuBrandString => Values.GetValueOrDefault("machdep.cpu.brand_string") as string;
	public static int? CpuCoreCount => Get<int>("hw.physicalcpu");
	public static long? MaxCpuFrequency => Get<long>("hw.cpufrequency_max");
	public static long? CpuFrequency => Get<long>("hw.cpufrequency");

	private static T? Get<T>(string name) where T : struct => Values.TryGetValue(name, out var value) ? (T)Convert.ChangeType(value, typeof(T)) : null;
}

public sealed record MetalDevice(string Name, ulong RecommendedMaxWorkingSetSize);

public static class Metal
{
	/// <summary>The GPUs the system reports.</summary>
	public static List<MetalDevice> Devices { get; } = new();

	public static IEnumerable<MetalDevice> GetAllDevices() => Devices.ToArray();
}
