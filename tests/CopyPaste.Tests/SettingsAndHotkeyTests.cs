/*
 * Tests settings persistence and the hotkey helpers without a form. The tests cover a
 * save-and-load round trip, defaults for a missing or malformed file, validation messages naming
 * what is missing, and the conversion from key events to native modifier flags and display text.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SaaS.OfficialWebSite.CopyPaste.Tests;

public class SettingsAndHotkeyTests
{
    [Fact]
    public void SavedSettingsComeBack()
    {
        Ui.ResetData();
        var settings = AppSettings.Load();
        settings.HotkeyModifiers = NativeMethods.MOD_ALT | NativeMethods.MOD_SHIFT | NativeMethods.MOD_NOREPEAT;
        settings.HotkeyVirtualKey = (uint)Keys.F5;
        settings.MaxHistoryItems = 30;
        settings.MonitorClipboard = false;
        settings.Save();

        var loaded = AppSettings.Load();

        Assert.Equal("Alt+Shift+F5", loaded.GetHotkeyDisplayText());
        Assert.Equal(30, loaded.MaxHistoryItems);
        Assert.False(loaded.MonitorClipboard);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("<AppSettings><MaxHistoryItems>oops")]
    public void MissingOrBrokenSettingsGiveDefaults(string? content)
    {
        Ui.ResetData();
        if (content != null)
        {
            File.WriteAllText(Path.Combine(Ui.DataDirectory, "settings.xml"), content);
        }

        var settings = AppSettings.Load();

        Assert.Equal(NativeMethods.MOD_CONTROL | NativeMethods.MOD_NOREPEAT, settings.HotkeyModifiers);
        Assert.Equal("Ctrl+1", settings.GetHotkeyDisplayText());
        Assert.Equal(200, settings.MaxHistoryItems);
        Assert.True(settings.MonitorClipboard);
    }

    [Fact]
    public void HotkeyValidationNamesWhatIsMissing()
    {
        // Control plus ControlKey has a modifier, but its only other key is itself a modifier, so
        // a main key is missing.
        Assert.False(HotkeyHelper.IsValidHotkey(Keys.Control | Keys.ControlKey, out var noMainKey));
        Assert.Equal("请包含主键（如数字、字母）。", noMainKey);
        Assert.False(HotkeyHelper.IsValidHotkey(Keys.D5, out var noModifier));
        Assert.Equal("请至少按下一个修饰键（Ctrl / Alt / Shift / Win）。", noModifier);
        // F13's key code holds the bits of the Win key code, yet it is no modifier.
        Assert.False(HotkeyHelper.IsValidHotkey(Keys.F13, out _));
        Assert.True(HotkeyHelper.IsValidHotkey(Keys.Shift | Keys.A, out _));
    }

    [Fact]
    public void HotkeyFlagsAlwaysHoldNoRepeatAndShowInFixedOrder()
    {
        // Shift, Alt and Control pressed together come back as native flags with MOD_NOREPEAT
        // added. They display as Ctrl, Alt, Shift in that order, whatever order the Keys flags
        // were combined in.
        var modifiers = HotkeyHelper.FromKeyEvent(Keys.Shift | Keys.Alt | Keys.Control | Keys.OemMinus, out var vk);

        Assert.Equal(NativeMethods.MOD_CONTROL | NativeMethods.MOD_ALT | NativeMethods.MOD_SHIFT | NativeMethods.MOD_NOREPEAT, modifiers);
        Assert.Equal((uint)Keys.OemMinus, vk);
        Assert.Equal("Ctrl+Alt+Shift+-", HotkeyHelper.FormatHotkey(modifiers, vk));
        // FromKeyEvent accepts a key with no modifier and returns MOD_NOREPEAT alone. Numpad keys
        // display as Num followed by the digit.
        Assert.Equal(NativeMethods.MOD_NOREPEAT, HotkeyHelper.FromKeyEvent(Keys.NumPad3, out vk));
        Assert.Equal("Win+Num3", HotkeyHelper.FormatHotkey(NativeMethods.MOD_WIN, vk));
        Assert.Equal("Ctrl+F12", HotkeyHelper.FormatHotkey(HotkeyHelper.FromKeyEvent(Keys.Control | Keys.F12, out vk), vk));
    }
}
