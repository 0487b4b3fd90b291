/*
 * Declares the user32 functions and constants the program uses for a global hotkey,
 * clipboard-change notification, switching the foreground window and synthetic keystrokes.
 * Modifier flags are single bits that can be OR-ed together. The INPUT, InputUnion, MOUSEINPUT and
 * KEYBDINPUT structs copy the native layouts, so an array of INPUT can be passed straight to
 * SendInput.
 */
using System;
using System.Runtime.InteropServices;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// user32 调用：全局热键、剪贴板监听、前台窗口与模拟按键。
/// </summary>
internal static class NativeMethods
{
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;
    public const uint MOD_SHIFT = 0x0004;
    public const uint MOD_WIN = 0x0008;
    /// <summary>
    /// Win32 stops sending repeated hotkey messages while the combination is held down when this
    /// flag is set.
    /// </summary>
    public const uint MOD_NOREPEAT = 0x4000;

    public const uint INPUT_KEYBOARD = 1;
    public const uint KEYEVENTF_KEYUP = 0x0002;

    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT
    {
        public uint type;
        public InputUnion U;
    }

    // The union also holds MOUSEINPUT, its largest member, so that INPUT has the size Windows
    // checks against cbSize (40 bytes on 64-bit).
    [StructLayout(LayoutKind.Explicit)]
    public struct InputUnion
    {
        [FieldOffset(0)] public MOUSEINPUT mi;
        /// <summary>
        /// ki shares offset 0 with mi, so only one of them is meaningful in each INPUT; type picks
        /// which one (INPUT_KEYBOARD for ki).
        /// </summary>
        [FieldOffset(0)] public KEYBDINPUT ki;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    /// <summary>
    /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error, as
    /// ClipboardMonitor does after a failed listener registration.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// cbSize must be the marshaled size of one INPUT. The return value is the number of events
    /// inserted, and 0 means input was blocked.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
}
