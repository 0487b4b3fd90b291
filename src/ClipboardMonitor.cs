using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 剪贴板监控（剪贴板格式监听）。
/// </summary>
internal sealed class ClipboardMonitor : NativeWindow, IDisposable
{
    private const int WM_CLIPBOARDUPDATE = 0x031D;

    private bool _installed;

    /// <summary>
    /// Set before the program writes the clipboard itself; the next change is then not recorded.
    /// </summary>
    public static bool SuppressNextChange { get; set; }

    public event EventHandler<string>? TextCaptured;

    public void Install()
    {
        if (_installed)
        {
            return;
        }

        if (Handle == IntPtr.Zero)
        {
            CreateHandle(new CreateParams { Caption = string.Empty });
        }

        if (!NativeMethods.AddClipboardFormatListener(Handle))
        {
            var err = Marshal.GetLastWin32Error();
            throw new InvalidOperationException("注册剪贴板监听失败，错误码: " + err);
        }

        _installed = true;
    }

    public void Uninstall()
    {
        if (!_installed)
        {
            return;
        }

        NativeMethods.RemoveClipboardFormatListener(Handle);
        _installed = false;
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_CLIPBOARDUPDATE)
        {
            if (SuppressNextChange)
            {
                SuppressNextChange = false;
            }
            else
            {
                var text = ReadText();
                if (text != null)
                {
                    TextCaptured?.Invoke(this, text);
                }
            }
        }

        base.WndProc(ref m);
    }

    private static string? ReadText()
    {
        try
        {
            return Clipboard.ContainsText() ? Clipboard.GetText() : null;
        }
        catch (ExternalException)
        {
            // The clipboard is held by another program right now; this change is skipped.
            return null;
        }
        catch (SerializationException)
        {
            // Mono, once the program has written the clipboard itself, takes text offered by an
            // owner that answers every format (such as xclip) for its own serialized data and
            // fails to read it; this change is skipped too.
            return null;
        }
    }

    public void Dispose()
    {
        Uninstall();
        if (Handle != IntPtr.Zero)
        {
            DestroyHandle();
        }
    }
}
