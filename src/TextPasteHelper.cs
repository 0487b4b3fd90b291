/*
 * Pastes a string into another window by temporarily placing it on the clipboard, bringing that
 * window to the foreground and synthesising Ctrl+V, then putting the earlier clipboard text back.
 * Each clipboard write sets ClipboardMonitor.SuppressNextChange first so the monitor skips changes
 * made here, and clears it again if the write fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste
{
    internal static class TextPasteHelper
    {
        public static void PasteToWindow(IntPtr targetWindow, string text)
        {
            // A zero handle or empty text makes the call do nothing, leaving the clipboard
            // untouched.
            if (targetWindow == IntPtr.Zero || string.IsNullOrEmpty(text)) return;

            string previousText = null;
            try
            {
                // Only text is saved; if the clipboard held something else, the restore step
                // clears it instead of restoring it.
                if (Clipboard.ContainsText())
                    previousText = Clipboard.GetText();
            }
            catch { }

            try
            {
                ClipboardMonitor.SuppressNextChange = true;
                Clipboard.SetText(text, TextDataFormat.UnicodeText);
            }
            catch
            {
                // If the clipboard cannot be written there is nothing to paste, so the restore
                // step is skipped too, and no change of ours is left to suppress.
                ClipboardMonitor.SuppressNextChange = false;
                return;
            }

            try
            {
                NativeMethods.SetForegroundWindow(targetWindow);
                // Gives the target window time to become the foreground window before the
                // keystrokes are sent.
                Thread.Sleep(80);
                SendCtrlV();
            }
            finally
            {
                // Runs even if sending input throws, so the earlier clipboard contents are
                // restored; the delay gives the target time to read the clipboard before it
                // changes back.
                Thread.Sleep(50);

                try
                {
                    ClipboardMonitor.SuppressNextChange = true;
                    if (previousText != null)
                        Clipboard.SetText(previousText, TextDataFormat.UnicodeText);
                    else
                        Clipboard.Clear();
                }
                catch
                {
                    ClipboardMonitor.SuppressNextChange = false;
                }
            }
        }

        private static void SendCtrlV()
        {
            // One SendInput call carries all four events in order, so the target sees V pressed
            // and released while Ctrl is held down.
            var inputs = new NativeMethods.INPUT[]
            {
                KeyDown(0x11), // VK_CONTROL
                KeyDown(0x56), // VK_V
                KeyUp(0x56),
                KeyUp(0x11),
            };
            NativeMethods.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<NativeMethods.INPUT>());
        }

        /// <summary>
        /// A zero dwFlags value marks a key press.
        /// </summary>
        private static NativeMethods.INPUT KeyDown(ushort vk) => new NativeMethods.INPUT
        {
            type = NativeMethods.INPUT_KEYBOARD,
            U = new NativeMethods.InputUnion { ki = new NativeMethods.KEYBDINPUT { wVk = vk, dwFlags = 0 } }
        };

        private static NativeMethods.INPUT KeyUp(ushort vk) => new NativeMethods.INPUT
        {
            type = NativeMethods.INPUT_KEYBOARD,
            U = new NativeMethods.InputUnion { ki = new NativeMethods.KEYBDINPUT { wVk = vk, dwFlags = NativeMethods.KEYEVENTF_KEYUP } }
        };
    }
}
