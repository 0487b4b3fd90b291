/*
 * Converts WinForms key data into the modifier flags and virtual-key code used for global hotkey
 * registration, checks that a pressed combination is usable as a hotkey, and renders flags plus
 * key back into readable text. FromKeyEvent and FormatHotkey work on the same flag constants, so a
 * captured combination can be stored as two integers and shown again later.
 */
using System.Text;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste
{
    internal static class HotkeyHelper
    {
        public static uint FromKeyEvent(Keys keyData, out uint virtualKey)
        {
            // MOD_NOREPEAT is always set so holding the hotkey does not fire it repeatedly.
            var modifiers = NativeMethods.MOD_NOREPEAT;
            if (keyData.HasFlag(Keys.Control)) modifiers |= NativeMethods.MOD_CONTROL;
            if (keyData.HasFlag(Keys.Alt)) modifiers |= NativeMethods.MOD_ALT;
            if (keyData.HasFlag(Keys.Shift)) modifiers |= NativeMethods.MOD_SHIFT;

            var key = keyData & Keys.KeyCode;
            // Keys has no Windows-key modifier flag, so the Win modifier is added only when the
            // key itself is LWin or RWin.
            if (key == Keys.LWin || key == Keys.RWin) modifiers |= NativeMethods.MOD_WIN;

            // Example: Ctrl+Shift+V yields NOREPEAT, CONTROL and SHIFT as modifiers and the value
            // of Keys.V as the virtual key.
            virtualKey = (uint)key;
            return modifiers;
        }

        public static bool IsValidHotkey(Keys keyData, out string error)
        {
            error = null;
            var key = keyData & Keys.KeyCode;
            // Rejects combinations whose main key is itself a modifier or absent, such as pressing
            // Ctrl alone.
            if (key == Keys.ControlKey || key == Keys.ShiftKey || key == Keys.Menu || key == Keys.LWin || key == Keys.RWin || key == Keys.None)
            {
                error = "请包含主键（如数字、字母）。";
                return false;
            }

            // Only the Ctrl, Alt and Shift flags count as modifiers here.
            var hasModifier = keyData.HasFlag(Keys.Control) ||
                              keyData.HasFlag(Keys.Alt) ||
                              keyData.HasFlag(Keys.Shift);
            if (!hasModifier)
            {
                error = "请至少按下一个修饰键（Ctrl / Alt / Shift / Win）。";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefixes always appear in the order Ctrl, Alt, Shift, Win and MOD_NOREPEAT is ignored;
        /// e.g. CONTROL and ALT with Keys.D1 give "Ctrl+Alt+1".
        /// </summary>
        public static string FormatHotkey(uint modifiers, uint virtualKey)
        {
            var sb = new StringBuilder();
            if ((modifiers & NativeMethods.MOD_CONTROL) != 0) sb.Append("Ctrl+");
            if ((modifiers & NativeMethods.MOD_ALT) != 0) sb.Append("Alt+");
            if ((modifiers & NativeMethods.MOD_SHIFT) != 0) sb.Append("Shift+");
            if ((modifiers & NativeMethods.MOD_WIN) != 0) sb.Append("Win+");

            sb.Append(GetKeyDisplayName((Keys)virtualKey));
            return sb.ToString();
        }

        private static string GetKeyDisplayName(Keys key)
        {
            switch (key)
            {
                case Keys.D0: return "0";
                case Keys.D1: return "1";
                case Keys.D2: return "2";
                case Keys.D3: return "3";
                case Keys.D4: return "4";
                case Keys.D5: return "5";
                case Keys.D6: return "6";
                case Keys.D7: return "7";
                case Keys.D8: return "8";
                case Keys.D9: return "9";
                case Keys.NumPad0: return "Num0";
                case Keys.NumPad1: return "Num1";
                case Keys.NumPad2: return "Num2";
                case Keys.NumPad3: return "Num3";
                case Keys.NumPad4: return "Num4";
                case Keys.NumPad5: return "Num5";
                case Keys.NumPad6: return "Num6";
                case Keys.NumPad7: return "Num7";
                case Keys.NumPad8: return "Num8";
                case Keys.NumPad9: return "Num9";
                case Keys.OemMinus: return "-";
                case Keys.Oemplus: return "+";
                case Keys.OemQuestion: return "/";
                case Keys.OemPeriod: return ".";
                case Keys.Oemcomma: return ",";
                // Keys without a special case use their enum name, such as "F5" or "V".
                default: return key.ToString();
            }
        }
    }
}
