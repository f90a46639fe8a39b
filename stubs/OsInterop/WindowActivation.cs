// Stand-in for the OS window activation calls (Win32 User32, macOS AppKit running applications): records what it is asked.
namespace Eltador.AvaloniaTheme.WindowsInterop
{
    public static class User32
    {
        public enum CmdShow { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_RESTORE = 9 }

        /// <summary>The window last brought to the foreground and the last show command per window.</summary>
        public static IntPtr ForegroundWindow { get; private set; }
        public static Dictionary<IntPtr, CmdShow> ShownWindows { get; } = new();

        public static bool ShowWindow(IntPtr window, CmdShow command) { ShownWindows[window] = command; return true; }

        public static bool SetForegroundWindow(IntPtr window) { ForegroundWindow = window; return true; }
    }
}

namespace Eltador.MacInterop.AppKit
{
    /// <summary>An application the host reports as running, by bundle identifier.</summary>
    public sealed class RunningApplication(string bundleIdentifier)
    {
        [Flags]
        public enum ActivationOptions { NSApplicationActivateAllWindows = 1, NSApplicationActivateIgnoringOtherApps = 2 }

        public static List<RunningApplication> Running { get; } = new();

        public string BundleIdentifier { get; } = bundleIdentifier;
        public ActivationOptions? LastActivation { get; private set; }

        public static IEnumerable<RunningApplication> RunningApplicationsWithBundleIdentifier(string bundleIdentifier)
            => Running.Where(a => a.BundleIdentifier == bundleIdentifier).ToArray();

        public bool ActivateWithOptions(ActivationOptions options) { LastActivation = options; return true; }
    }
}
