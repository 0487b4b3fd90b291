/*
 * Registers one system-wide hotkey on a hidden native window and raises ShowHistoryRequested when
 * the hotkey's WM_HOTKEY message arrives. Only one registration is active at a time, under a fixed
 * ID; each call to Register releases the previous one first.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 全局快捷键（注册热键）。
/// </summary>
internal sealed class GlobalHotkeyManager : NativeWindow, IDisposable
{
    private const int WM_HOTKEY = 0x0312;
    private const int ShowHistoryHotKeyId = 9001;

    private uint _modifiers;
    private uint _virtualKey;
    private bool _registered;

    public event EventHandler? ShowHistoryRequested;

    public void Register(uint modifiers, uint virtualKey)
    {
        Unregister();

        _modifiers = modifiers;
        _virtualKey = virtualKey;

        // The hidden window is created on first use and reused for later registrations.
        if (Handle == IntPtr.Zero)
        {
            CreateHandle(new CreateParams { Caption = string.Empty });
        }

        // On failure the Win32 error code goes into the exception message and _registered stays
        // false, so a later Unregister does nothing.
        if (!NativeMethods.RegisterHotKey(Handle, ShowHistoryHotKeyId, _modifiers, _virtualKey))
        {
            var err = Marshal.GetLastWin32Error();
            throw new InvalidOperationException("注册全局快捷键失败（可能已被占用），错误码: " + err);
        }

        _registered = true;
    }

    public void Unregister()
    {
        if (!_registered)
        {
            return;
        }

        NativeMethods.UnregisterHotKey(Handle, ShowHistoryHotKeyId);
        _registered = false;
    }

    protected override void WndProc(ref Message m)
    {
        // Other messages, and hotkeys with a different ID, are passed on without raising the
        // event.
        if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == ShowHistoryHotKeyId)
        {
            ShowHistoryRequested?.Invoke(this, EventArgs.Empty);
        }

        base.WndProc(ref m);
    }

    /// <summary>
    /// The hotkey is released before the window that owns it is destroyed.
    /// </summary>
    public void Dispose()
    {
        Unregister();
        if (Handle != IntPtr.Zero)
        {
            DestroyHandle();
        }
    }
}
