/*
 * Tests check four things: that commands report a run through the static CommandObserver event
 * only once the run succeeds, that a HotKey keeps its stroke in two integer settings and raises
 * RegistrationChanged, that HotKeyFormatter and GuiModeTextConverter produce user-facing text, and
 * that HotKeySelectionHelper builds a stroke from successive key-down events. The tests supply
 * their own small command and setting classes, so each assertion depends only on the code under
 * test. CommandExecuted is process-wide, so each counter filters by command instance.
 */
using System.ComponentModel;
using Avalonia.Input;
using Eltador.Commands;
using Eltador.EltadorSettings;
using Eltador.Hotkeys;
using Xunit;
using static Avalonia.Input.KeyModifiers;

namespace Eltador.Common.Tests;

public class CommandAndHotKeyTests
{
    /// <summary>
    /// Wraps a delegate so each test decides whether the synchronous body succeeds or throws.
    /// </summary>
    sealed class SyncCommand(Action action) : Command
    {
        protected override void OnExecute() => action();
    }

    /// <summary>
    /// Hands back the delegate's task, so the test controls when and how the asynchronous run
    /// finishes.
    /// </summary>
    sealed class TaskCommand(Func<Task> action) : AsyncCommand
    {
        protected override Task OnExecuteAsync() => action();
    }

    /// <summary>
    /// In-memory setting in which only ActiveValue raises PropertyChanged. That is the only way
    /// HotKey can learn of a change made after it was constructed.
    /// </summary>
    sealed class Setting(int value = 0) : ICurrentSingleSetting<int>
    {
        int _value = value;
        public event PropertyChangedEventHandler? PropertyChanged;

        public int ActiveValue
        {
            get => _value;
            // Raises the event on every assignment, even when the value is unchanged.
            set { _value = value; PropertyChanged?.Invoke(this, new(nameof(ActiveValue))); }
        }

        public int SerializedValue { get; set; }
        public bool CanSetToDefault => false;
        public bool IsLocked { get; set; }
        public bool SetToDefault() => false;
    }

    /// <summary>
    /// The handler is never removed and stays on the static event. Comparing by reference keeps
    /// commands from other tests out of this counter.
    /// </summary>
    static Func<int> Observe(CommandBase command)
    {
        var seen = 0;
        CommandObserver.CommandExecuted += (_, c) => { if (c == command) seen++; };
        return () => seen;
    }

    /// <summary>
    /// Only the physical key, the modifiers and the KeyDown routed event are set, which is what
    /// UpdateHotKey reads here.
    /// </summary>
    static KeyEventArgs Press(PhysicalKey key, KeyModifiers modifiers) =>
        new() { PhysicalKey = key, KeyModifiers = modifiers, RoutedEvent = InputElement.KeyDownEvent };

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Command_RunsActionAndReportsOnlySuccess(bool fail)
    {
        var ran = 0;
        // The body counts its call before throwing, so ran is 1 in both cases and the only
        // difference is whether the observer fired.
        var command = new SyncCommand(() => { ran++; if (fail) throw new InvalidOperationException(); });
        var seen = Observe(command);
        if (fail) Assert.Throws<InvalidOperationException>(command.Execute);
        else command.Execute();
        // With fail true the expected pair is (1, 0); without failure it is (1, 1).
        Assert.Equal((1, fail ? 0 : 1), (ran, seen()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AsyncCommand_ReportsOnlyAfterTaskSucceeds(bool fail)
    {
        // The gate keeps the command's task pending, so the test can show that nothing is reported
        // while it runs.
        var gate = new TaskCompletionSource();
        var command = new TaskCommand(() => gate.Task);
        var seen = Observe(command);
        var run = command.ExecuteAsync();
        // ExecuteAsync has already returned here, but the task is still pending, so the count must
        // still be 0.
        Assert.Equal(0, seen());
        if (fail) gate.SetException(new InvalidOperationException());
        else gate.SetResult();
        if (fail) await Assert.ThrowsAsync<InvalidOperationException>(() => run);
        else await run;
        Assert.Equal(fail ? 0 : 1, seen());
    }

    [Fact]
    public void HotKey_KeepsStrokeInSettingsAndFormatsIt()
    {
        Setting modifiers = new(), key = new();
        var hotKey = new HotKey(modifiers, key);
        var changes = 0;
        hotKey.RegistrationChanged += (_, _) => changes++;
        hotKey.KeyStroke = new KeyStroke(Shift | Control, PhysicalKey.F5);
        // The modifiers setting stores the combined flag value and the key setting stores the F5
        // value. One RegistrationChanged is raised and the hotkey becomes active.
        Assert.Equal(((int)(Shift | Control), (int)PhysicalKey.F5, 1, true), (modifiers.ActiveValue, key.ActiveValue, changes, hotKey.IsActive));
        // A fresh HotKey over the same settings yields the same text, which shows the stroke lives
        // in the settings. Ctrl is named before Shift.
        Assert.Equal("Ctrl + Shift + F5", HotKeyFormatter.FormatLocalizedKey(new HotKey(modifiers, key)));
        // A stroke with no key clears both settings, including the Alt modifier. It deactivates
        // the hotkey and still counts as a change.
        hotKey.KeyStroke = new KeyStroke(Alt, PhysicalKey.None);
        Assert.Equal((0, 0, 2, false), (modifiers.ActiveValue, key.ActiveValue, changes, hotKey.IsActive));
        Assert.Equal("", HotKeyFormatter.FormatLocalizedKey(hotKey));
    }

    [Fact]
    public void HotKey_ReactsToKeySettingOnly()
    {
        Setting modifiers = new((int)Control), key = new((int)PhysicalKey.A);
        var hotKey = new HotKey(modifiers, key);
        var changes = 0;
        hotKey.RegistrationChanged += (_, _) => changes++;
        // Changing only the modifier setting raises nothing, and the text still shows Ctrl, so the
        // hotkey keeps its previous stroke.
        modifiers.ActiveValue = (int)Alt;
        Assert.Equal((0, "Ctrl + A"), (changes, HotKeyFormatter.FormatLocalizedKey(hotKey)));
        // A key change makes the hotkey read both settings again, which yields Alt + B and one
        // change.
        key.ActiveValue = (int)PhysicalKey.B;
        Assert.Equal((1, "Alt + B"), (changes, HotKeyFormatter.FormatLocalizedKey(hotKey)));
        // Key 0 deactivates the hotkey and also resets the modifier setting to 0.
        key.ActiveValue = 0;
        Assert.Equal((2, false, 0), (changes, hotKey.IsActive, modifiers.ActiveValue));
    }

    [Fact]
    public void HotKeyFormatter_NamesDigitKeysForUsers()
        => Assert.Equal("5", HotKeyFormatter.FormatLocalizedKey(new KeyStroke(None, PhysicalKey.Digit5)));

    [Fact]
    public void GuiModeTitles_OnePerModeAndUnknownThrows()
    {
        var modes = Enum.GetValues<GuiMode>();
        // Equal counts mean every GuiMode value maps to its own distinct title.
        Assert.Equal(modes.Length, modes.Select(GuiModeTextConverter.ConvertToLocalizedText).Distinct().Count());
        Assert.Throws<NotImplementedException>(() => GuiModeTextConverter.ConvertToLocalizedText((GuiMode)99));
    }

    [Fact]
    public void HotKeySelection_CollectsModifiersAndKey()
    {
        var helper = new HotKeySelectionHelper();
        var states = 0;
        helper.StateChanged += (_, _) => states++;
        // F5 with no modifier is flagged as dangerous.
        helper.UpdateHotKey(Press(PhysicalKey.F5, None));
        Assert.True(helper.IsDangerousHotKey);
        // Modifier key presses add their flags but keep F5 as the key. Together with the first
        // press, this makes three StateChanged events.
        helper.UpdateHotKey(Press(PhysicalKey.ControlLeft, Control));
        helper.UpdateHotKey(Press(PhysicalKey.ShiftRight, Control | Shift));
        Assert.Equal(new KeyStroke(Control | Shift, PhysicalKey.F5), helper.GetActiveHotKey());
        Assert.Equal((true, false, 3), (helper.HasFullHotKey, helper.IsDangerousHotKey, states));
        // Reset empties the stroke and raises StateChanged a fourth time.
        helper.Reset();
        Assert.Equal((false, 4), (helper.HasFullHotKey, states));
    }

    /// <summary>
    /// After F5, pressing Escape with no modifier clears the key to None. With Control held, Escape
    /// replaces F5.
    /// </summary>
    [Theory]
    [InlineData(None, PhysicalKey.None)]
    [InlineData(Control, PhysicalKey.Escape)]
    public void HotKeySelection_ProhibitedKeyNeedsModifier(KeyModifiers modifiers, PhysicalKey expected)
    {
        var helper = new HotKeySelectionHelper();
        helper.UpdateHotKey(Press(PhysicalKey.F5, modifiers));
        helper.UpdateHotKey(Press(PhysicalKey.Escape, modifiers));
        Assert.Equal(new KeyStroke(modifiers, expected), helper.GetActiveHotKey());
    }
}
