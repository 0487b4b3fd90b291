/*
 * Captures clipboard text into a history service, opens a history popup from a global hotkey or
 * the tray menu, and keeps its settings in AppSettings. Form1_Load wires everything up in order:
 * it loads and trims the history, copies the settings into the controls, then creates the
 * clipboard monitor and the hotkey manager. Captured text is sent to the UI thread and added to
 * the history. The history's change event refreshes the count label. Closing the window only
 * minimizes it to the tray; the tray Exit item is the way to actually quit, and OnFormClosed then
 * disposes the native helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 主窗口：剪贴板监控、历史持久化、全局快捷键与托盘。
/// </summary>
public partial class Form1 : Form
{
    private readonly AppSettings _settings = AppSettings.Load();
    private readonly ClipboardHistoryService _history = new();
    private ClipboardMonitor? _clipboardMonitor;
    /// <summary>
    /// Created in Form1_Load. Until then it is null, and ProcessCmdKey assumes it exists.
    /// </summary>
    private GlobalHotkeyManager? _hotkeyManager;
    private HistoryPopupForm? _popupForm;
    /// <summary>
    /// While true, ProcessCmdKey treats the next key press as the new hotkey instead of passing it
    /// on.
    /// </summary>
    private bool _capturingHotkey;
    /// <summary>
    /// Set only by the Exit menu item, so that Form1_FormClosing stops turning a close into a
    /// minimize.
    /// </summary>
    private bool _reallyExit;

    public Form1()
    {
        InitializeComponent();
        Icon = TrayIconHelper.CreateApplicationIcon();
        notifyIcon.Icon = Icon;
    }

    private void Form1_Load(object? sender, EventArgs e)
    {
        // Persisted entries are loaded before Configure, so the size limit also trims what was
        // loaded.
        _history.LoadPersisted();
        _history.Configure(_settings.MaxHistoryItems);
        _history.HistoryChanged += (_, _) => UpdateCountLabel();

        txtHotkey.Text = _settings.GetHotkeyDisplayText();
        menuShowHistory.Text = "弹出历史 (" + txtHotkey.Text + ")";
        // This fires chkMonitor_CheckedChanged when the value differs, but _clipboardMonitor is
        // still null here, so the handler only saves the setting and does not install anything.
        chkMonitor.Checked = _settings.MonitorClipboard;
        // Clamps the stored limit into the control's 10–1000 range; a stored 5000 becomes 1000. If
        // the clamped value differs from the current one, numMaxHistory_ValueChanged saves it and
        // reconfigures the history.
        numMaxHistory.Value = Math.Max(numMaxHistory.Minimum, Math.Min(numMaxHistory.Maximum, _settings.MaxHistoryItems));

        _clipboardMonitor = new ClipboardMonitor();
        _clipboardMonitor.TextCaptured += OnTextCaptured;

        _hotkeyManager = new GlobalHotkeyManager();
        // BeginInvoke queues the popup to open after the hotkey message has finished being
        // handled, instead of opening it inside WndProc.
        _hotkeyManager.ShowHistoryRequested += (_, _) => BeginInvoke(new Action(ShowHistoryPopup));

        // Both steps share one try block, so an exception from Install means the hotkey is not
        // registered; the error message is shown in the status label.
        try
        {
            if (_settings.MonitorClipboard)
            {
                _clipboardMonitor.Install();
            }

            _hotkeyManager.Register(_settings.HotkeyModifiers, _settings.HotkeyVirtualKey);
        }
        catch (Exception ex)
        {
            lblStatus.ForeColor = Color.Red;
            lblStatus.Text = "启动异常: " + ex.Message;
        }

        UpdateCountLabel();
        // Runs the resize logic once, so a form that starts minimized goes straight to the tray.
        Form1_Resize(this, EventArgs.Empty);
    }

    private void OnTextCaptured(object? sender, string text)
    {
        // The monitor may raise its event on another thread; in that case the same method is
        // queued again on the UI thread with the same arguments.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<object?, string>(OnTextCaptured), sender, text);
            return;
        }

        _history.TryAdd(text, copyToClipboard: false);
    }

    private void ShowHistoryPopup()
    {
        // The foreground window is read before the popup is created or shown, so it still refers
        // to the window the user was working in.
        var foreground = NativeMethods.GetForegroundWindow();
        if (_popupForm == null || _popupForm.IsDisposed)
        {
            _popupForm = new HistoryPopupForm(_history);
        }

        _popupForm.ShowAtCursor(foreground);
    }

    private void UpdateCountLabel()
    {
        lblCount.Text = $"历史条数：{_history.Count}（已加载最近{ClipboardHistoryService.PersistedDays}天 txt）";
    }

    private void btnSetHotkey_Click(object? sender, EventArgs e)
    {
        _capturingHotkey = true;
        txtHotkey.Text = "请按下新的快捷键组合…";
        txtHotkey.Focus();
        lblStatus.Text = "正在捕获快捷键，按 Esc 取消";
        lblStatus.ForeColor = Color.DarkOrange;
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (_capturingHotkey)
        {
            if ((keyData & Keys.KeyCode) == Keys.Escape)
            {
                _capturingHotkey = false;
                txtHotkey.Text = _settings.GetHotkeyDisplayText();
                lblStatus.ForeColor = Color.Green;
                lblStatus.Text = "已取消快捷键设置";
                return true;
            }

            // An invalid combination shows the error and keeps capture mode on, so the user can
            // try another key.
            if (!HotkeyHelper.IsValidHotkey(keyData, out var validationError))
            {
                lblStatus.Text = validationError;
                return true;
            }

            var newModifiers = HotkeyHelper.FromKeyEvent(keyData, out var newVk);
            try
            {
                // Register releases the current hotkey first, so the settings are changed and
                // saved only after the new combination registers successfully.
                _hotkeyManager!.Register(newModifiers, newVk);
                _settings.HotkeyModifiers = newModifiers;
                _settings.HotkeyVirtualKey = newVk;
                _settings.Save();
                txtHotkey.Text = _settings.GetHotkeyDisplayText();
                menuShowHistory.Text = "弹出历史 (" + txtHotkey.Text + ")";
                lblStatus.ForeColor = Color.Green;
                lblStatus.Text = "快捷键已更新为 " + txtHotkey.Text;
            }
            catch (Exception ex)
            {
                try
                {
                    // The old hotkey was already released when the new registration failed, so it
                    // is registered again from the unchanged settings.
                    _hotkeyManager!.Register(_settings.HotkeyModifiers, _settings.HotkeyVirtualKey);
                }
                catch
                {
                    // 忽略恢复失败，保留原快捷键配置。
                }

                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = ex.Message;
                txtHotkey.Text = _settings.GetHotkeyDisplayText();
            }
            finally
            {
                // Capture mode ends whether or not the registration worked.
                _capturingHotkey = false;
            }

            // Returning true swallows every key while capturing, so the key is not also handled by
            // the focused control.
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void chkMonitor_CheckedChanged(object? sender, EventArgs e)
    {
        _settings.MonitorClipboard = chkMonitor.Checked;
        // The choice is saved before the null check, so it is also kept when this runs from
        // Form1_Load before the monitor exists.
        _settings.Save();

        if (_clipboardMonitor == null)
        {
            return;
        }

        try
        {
            if (chkMonitor.Checked)
            {
                _clipboardMonitor.Install();
            }
            else
            {
                _clipboardMonitor.Uninstall();
            }

            lblStatus.ForeColor = Color.Green;
            lblStatus.Text = chkMonitor.Checked ? "剪贴板监控已开启" : "剪贴板监控已关闭";
        }
        catch (Exception ex)
        {
            lblStatus.ForeColor = Color.Red;
            lblStatus.Text = ex.Message;
        }
    }

    private void numMaxHistory_ValueChanged(object? sender, EventArgs e)
    {
        // The control's Minimum and Maximum keep this between 10 and 1000, so the cast cannot
        // overflow.
        var max = (int)numMaxHistory.Value;
        _settings.MaxHistoryItems = max;
        _settings.Save();
        _history.Configure(max);
        UpdateCountLabel();
    }

    private void btnClearHistory_Click(object? sender, EventArgs e)
    {
        var result = MessageBox.Show(
            "确定清空全部剪贴板历史？",
            "确认",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (result != DialogResult.Yes)
        {
            return;
        }

        _history.Clear();
        UpdateCountLabel();
    }

    private void btnShowHistory_Click(object? sender, EventArgs e)
    {
        ShowHistoryPopup();
    }

    private void Form1_Resize(object? sender, EventArgs e)
    {
        // Both the minimize button and a cancelled close end up here, and either one sends the
        // window to the tray.
        if (WindowState == FormWindowState.Minimized)
        {
            Hide();
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(2000, "剪贴板历史", "程序在托盘运行，" + txtHotkey.Text + " 弹出历史", ToolTipIcon.Info);
        }
    }

    private void Form1_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Only a close started by the user is cancelled. Setting WindowState to Minimized raises
        // Resize, which hides the window.
        if (!_reallyExit && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            WindowState = FormWindowState.Minimized;
        }
    }

    private void notifyIcon_DoubleClick(object? sender, EventArgs e)
    {
        ShowMainWindow();
    }

    private void menuShowSettings_Click(object? sender, EventArgs e)
    {
        ShowMainWindow();
    }

    private void menuAbout_Click(object? sender, EventArgs e)
    {
        // Mono's shell execute no longer hands a URL to the desktop, so on Linux the page is
        // opened through xdg-open.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            System.Diagnostics.Process.Start("xdg-open", "https://vendor.example/Tools/CopyPaste");
            return;
        }

        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/Tools/CopyPaste") { UseShellExecute = true });
    }

    private void menuExit_Click(object? sender, EventArgs e)
    {
        _reallyExit = true;
        System.Windows.Forms.Application.Exit();
    }

    private void ShowMainWindow()
    {
        // Show comes before restoring WindowState, because while the form is still minimized the
        // Resize handler would hide it again.
        Show();
        WindowState = FormWindowState.Normal;
        Activate();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _clipboardMonitor?.Dispose();
        _hotkeyManager?.Dispose();
        // The icon is hidden before it is disposed, so it does not stay in the tray after the
        // process ends.
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
        base.OnFormClosed(e);
    }
}
