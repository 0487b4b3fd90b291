/*
 * Drives the main form end to end: each test runs inside Ui.WithForm1, reaches private controls
 * and fields by name, and asserts the texts shown, the saved settings, history counts and files.
 * Clipboard writes are real and are noticed by the message-driven monitor, so effects that depend
 * on them are checked through Ui.Pump with a condition instead of at once. Protected members are
 * reached by reflection, and modal boxes are answered by a timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SaaS.OfficialWebSite.CopyPaste.Tests;

public class Form1Tests
{
    /// <summary>
    /// Ctrl with MOD_NOREPEAT matches the default modifiers in AppSettings.
    /// </summary>
    private const uint CtrlNoRepeat = NativeMethods.MOD_CONTROL | NativeMethods.MOD_NOREPEAT;

    private static void ProcessKey(Form1 form, Keys keys)
    {
        var args = new object[] { new Message(), keys };
        // ProcessCmdKey is protected, so it is invoked by reflection with an empty Message. This
        // feeds a key combination to the form while it is capturing a hotkey.
        typeof(Form1).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, args);
    }

    /// <summary>
    /// Answers the next 确认 message box with the button that choose picks.
    /// </summary>
    private static void AnswerConfirmation(Func<Form, IButtonControl> choose)
    {
        // A Forms timer ticks on the UI thread even while the modal box runs its own loop, which
        // is how the box is found and answered. The timer is disposed before the click so a later
        // tick cannot answer a second time.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == "确认");
            if (box != null)
            {
                timer.Dispose();
                choose(box).PerformClick();
            }
        };
        timer.Start();
    }

    [Fact]
    public void StartShowsSavedHotkeyAndLoadedHistory() => Ui.WithForm1(form =>
    {
        Assert.Equal("剪贴板历史记忆", form.Text);
        Assert.NotNull(form.Icon);
        Assert.Equal("Ctrl+Alt+5", Ui.Control<TextBox>(form, "txtHotkey").Text);
        Assert.Equal("弹出历史 (Ctrl+Alt+5)", Ui.Field<ToolStripMenuItem>(form, "menuShowHistory").Text);
        Assert.Equal("历史条数：2（已加载最近3天 txt）", Ui.Control<Label>(form, "lblCount").Text);
        Assert.DoesNotContain("启动异常", Ui.Control<Label>(form, "lblStatus").Text);
    }, prepare: () =>
    {
        var settings = AppSettings.Load();
        settings.HotkeyModifiers = CtrlNoRepeat | NativeMethods.MOD_ALT;
        settings.HotkeyVirtualKey = (uint)Keys.D5;
        settings.Save();
        new ClipboardHistoryService().TryAdd("older", copyToClipboard: false);
        new ClipboardHistoryService().TryAdd("newer", copyToClipboard: false);
    });

    [Fact]
    public void CopiedTextBecomesNewestEntryInTodaysFile() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        // The text contains a line feed. The monitor must capture it, and today's file must hold
        // it escaped as backslash-n on one line.
        Clipboard.SetText("copied elsewhere\nsecond line");

        Assert.True(Ui.Pump(() => history.Count == 1));
        Assert.Equal("copied elsewhere\nsecond line", history.Search("")[0].Text);
        Assert.Equal("历史条数：1（已加载最近3天 txt）", Ui.Control<Label>(form, "lblCount").Text);
        // The file starts with a UTF-8 byte-order mark and ends with a newline, and both are
        // trimmed before the escaped line is compared.
        Assert.Equal(@"copied elsewhere\nsecond line", File.ReadAllText(Ui.TodayFile).Trim('\uFEFF', '\n'));
    });

    [Fact]
    public void OwnWritesAndUntickedMonitorRecordNothing() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        var monitor = Ui.Control<CheckBox>(form, "chkMonitor");
        // Setting the flag by hand imitates the program's own write: the next update must clear
        // the flag without recording anything.
        ClipboardMonitor.SuppressNextChange = true;
        Clipboard.SetText("put there by the program");
        Assert.True(Ui.Pump(() => !ClipboardMonitor.SuppressNextChange));

        monitor.Checked = false;
        Assert.Equal("剪贴板监控已关闭", Ui.Control<Label>(form, "lblStatus").Text);
        // Unticking the box also persists MonitorClipboard as false.
        Assert.False(AppSettings.Load().MonitorClipboard);
        Clipboard.SetText("copied while off");
        // This wait is expected to run out, because nothing may be recorded while monitoring is
        // off.
        Ui.Pump(() => history.Count > 0, 500);
        Assert.Equal(0, history.Count);

        monitor.Checked = true;
        Clipboard.SetText("copied when on again");
        Assert.True(Ui.Pump(() => history.Count == 1));
    });

    [Fact]
    public void LowerLimitIsSavedAndTrimsAtOnce() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        for (var i = 0; i < 12; i++)
        {
            history.TryAdd("entry " + i, copyToClipboard: false);
        }

        // Setting the value must trim at once, from 12 entries to 10 with entry 11 on top, and
        // must also save the new limit.
        Ui.Control<NumericUpDown>(form, "numMaxHistory").Value = 10;

        Assert.Equal(10, history.Count);
        Assert.Equal("entry 11", history.Search("")[0].Text);
        Assert.Equal(10, AppSettings.Load().MaxHistoryItems);
    });

    [Fact]
    public void NewHotkeyIsRegisteredSavedAndShown() => Ui.WithForm1(form =>
    {
        var box = Ui.Control<TextBox>(form, "txtHotkey");
        // The button puts the form into capture mode, shown by the prompt in the box.
        Ui.Control<Button>(form, "btnSetHotkey").PerformClick();
        Assert.Equal("请按下新的快捷键组合…", box.Text);

        ProcessKey(form, Keys.Control | Keys.Alt | Keys.D7);

        Assert.Equal("Ctrl+Alt+7", box.Text);
        Assert.Equal("快捷键已更新为 Ctrl+Alt+7", Ui.Control<Label>(form, "lblStatus").Text);
        Assert.Equal("弹出历史 (Ctrl+Alt+7)", Ui.Field<ToolStripMenuItem>(form, "menuShowHistory").Text);
        Assert.Equal("Ctrl+Alt+7", AppSettings.Load().GetHotkeyDisplayText());
        // Real key presses of the new combination must open the popup, proving that the global
        // registration changed and not only the texts.
        Ui.Press(0x11, 0x12, 0x37);
        Assert.True(Ui.Pump(() => Ui.VisiblePopup() != null));
    });

    [Fact]
    public void BadOrTakenHotkeyKeepsTheOldOne() => Ui.WithForm1(form =>
    {
        var box = Ui.Control<TextBox>(form, "txtHotkey");
        var status = Ui.Control<Label>(form, "lblStatus");
        Ui.Control<Button>(form, "btnSetHotkey").PerformClick();

        ProcessKey(form, Keys.D5);
        Assert.Equal("请至少按下一个修饰键（Ctrl / Alt / Shift / Win）。", status.Text);
        Assert.Equal("请按下新的快捷键组合…", box.Text);

        // Another manager takes Ctrl+2 first, so the form's registration of the same combination
        // fails. The form must then keep Ctrl+1 both on screen and in the saved settings.
        var other = new GlobalHotkeyManager();
        other.Register(CtrlNoRepeat, (uint)Keys.D2);
        ProcessKey(form, Keys.Control | Keys.D2);
        other.Unregister();
        // The status carries the Win32 error code reported by the failed registration.
        Assert.Equal("注册全局快捷键失败（可能已被占用），错误码: 1409", status.Text);
        Assert.Equal("Ctrl+1", box.Text);
        Assert.Equal("Ctrl+1", AppSettings.Load().GetHotkeyDisplayText());

        Ui.Control<Button>(form, "btnSetHotkey").PerformClick();
        // Escape during capture cancels without changing the hotkey.
        ProcessKey(form, Keys.Escape);
        Assert.Equal("已取消快捷键设置", status.Text);
        Assert.Equal("Ctrl+1", box.Text);

        // Ctrl+1 must still open the popup, so neither failed attempt dropped the old
        // registration.
        Ui.Press(0x11, 0x31);
        Assert.True(Ui.Pump(() => Ui.VisiblePopup() != null));
    });

    [Fact]
    public void ClearAsksAndOnlyYesEmptiesHistory() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        history.TryAdd("kept until yes", copyToClipboard: false);
        var clear = Ui.Control<Button>(form, "btnClearHistory");

        // The timer answers while PerformClick is blocked in the modal box. A cancel answer must
        // keep both the entry and today's file.
        AnswerConfirmation(box => box.CancelButton);
        clear.PerformClick();
        Assert.Equal(1, history.Count);
        Assert.True(File.Exists(Ui.TodayFile));

        AnswerConfirmation(box => box.AcceptButton);
        clear.PerformClick();
        Assert.Equal(0, history.Count);
        // A yes answer removes the list entry and today's file together, and the count label
        // follows.
        Assert.False(File.Exists(Ui.TodayFile));
        Assert.Equal("历史条数：0（已加载最近3天 txt）", Ui.Control<Label>(form, "lblCount").Text);
    });

    [Fact]
    public void CloseHidesToTrayAndTrayMenuServes() => Ui.WithForm1(form =>
    {
        // A fake xdg-open script placed first on PATH writes its arguments to a file, so the About
        // item's launch can be observed without a browser.
        var browser = Path.Combine(Ui.DataDirectory, "fake-browser");
        var opened = Path.Combine(browser, "opened.txt");
        Directory.CreateDirectory(browser);
        File.Delete(opened);
        File.WriteAllText(Path.Combine(browser, "xdg-open"), "#!/bin/sh\necho \"$@\" > " + opened + "\n");
        Process.Start("chmod", "+x " + Path.Combine(browser, "xdg-open"))!.WaitForExit();
        Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));

        // Hiding on minimize needs a window manager to minimize; bare Xvfb has none, so the
        // hidden state is made by hand after checking that closing was turned down.
        form.Close();
        // This lets the close request be processed before checking that the form survived and the
        // tray icon is shown.
        Ui.Pump(() => false, 200);
        Assert.False(form.IsDisposed);
        Assert.True(Ui.Field<NotifyIcon>(form, "notifyIcon").Visible);
        form.Hide();

        Ui.Field<ToolStripMenuItem>(form, "menuShowSettings").PerformClick();
        Assert.True(form.Visible);
        Assert.Equal(FormWindowState.Normal, form.WindowState);

        Ui.Field<ToolStripMenuItem>(form, "menuAbout").PerformClick();
        Assert.True(Ui.Pump(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0));
        Assert.Equal("https://vendor.example/Tools/CopyPaste", File.ReadAllText(opened).Trim());

        // The exit menu item really closes the form, unlike the window's close button.
        Ui.Field<ToolStripMenuItem>(form, "menuExit").PerformClick();
        Assert.True(form.IsDisposed);
    });
}
