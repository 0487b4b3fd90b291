/*
 * Checks the history popup: opening it by hotkey at the cursor, listing newest first, filtering as
 * letters are typed, moving between the search box and the list, closing on Escape, pasting into
 * the window in front on Enter, and the right-click copy menu. Keys are sent as real input through
 * Ui.Press, and popup state is read from private fields by name.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SaaS.OfficialWebSite.CopyPaste.Tests;

public class PopupTests
{
    /// <summary>
    /// Windows virtual-key codes for the keys the popup reacts to.
    /// </summary>
    private const ushort VK_RETURN = 0x0D, VK_CONTROL = 0x11, VK_ESCAPE = 0x1B, VK_UP = 0x26, VK_DOWN = 0x28;

    private static string[] Listed(HistoryPopupForm popup)
    {
        var list = Ui.Field<ListBox>(popup, "_listBox");
        var texts = new string[list.Items.Count];
        for (var i = 0; i < texts.Length; i++)
        {
            texts[i] = ((ClipboardHistoryItem)list.Items[i]).Text;
        }

        return texts;
    }

    /// <summary>
    /// Gives the popup the keyboard, as a window manager does when it is activated.
    /// </summary>
    private static HistoryPopupForm Focus(HistoryPopupForm? popup)
    {
        Assert.NotNull(popup);
        NativeMethods.SetForegroundWindow(popup!.Handle);
        Ui.Pump(() => false, 200);
        return popup;
    }

    [Fact]
    public void HotkeyOpensPopupAtMouseForWindowInFront() => Ui.WithForm1(form =>
    {
        NativeMethods.SetForegroundWindow(form.Handle);
        // The cursor sits where the popup's top-left corner is expected. The form is put in front
        // first, so the popup must record it as the paste target.
        Cursor.Position = new Point(200, 150);
        Ui.Press(VK_CONTROL, 0x31);

        Assert.True(Ui.Pump(() => Ui.VisiblePopup() != null));
        var popup = Ui.VisiblePopup()!;
        Assert.Equal(new Point(200, 150), popup.Location);
        Assert.Equal(form.Handle, Ui.Field<System.IntPtr>(popup, "_targetWindow"));
    });

    [Fact]
    public void PopupListsNewestFirstFiltersAndCloses() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        history.TryAdd("alpha one", copyToClipboard: false);
        history.TryAdd("beta", copyToClipboard: false);
        history.TryAdd("ALPHA two", copyToClipboard: false);

        Ui.Field<ToolStripMenuItem>(form, "menuShowHistory").PerformClick();
        var popup = Focus(Ui.VisiblePopup());
        Assert.Equal(new[] { "ALPHA two", "beta", "alpha one" }, Listed(popup));

        // Two typed letters go into the search box, which must drop beta and keep both alpha
        // entries regardless of case.
        Ui.Press(0x41);
        Ui.Press(0x4C);
        Assert.True(Ui.Pump(() => Listed(popup).Length == 2));
        Assert.Equal(new[] { "ALPHA two", "alpha one" }, Listed(popup));

        var list = Ui.Field<ListBox>(popup, "_listBox");
        // Down must move focus into the list, and Up must return it to the search box.
        Ui.Press(VK_DOWN);
        Assert.True(Ui.Pump(() => list.Focused));
        Ui.Press(VK_UP);
        Assert.True(Ui.Pump(() => Ui.Field<TextBox>(popup, "_txtSearch").Focused));
        Ui.Press(VK_ESCAPE);
        // Escape must dispose the popup, not just hide it. Reopening from the button then lists
        // all three entries again, so the filter does not carry over.
        Assert.True(Ui.Pump(() => popup.IsDisposed));

        Ui.Control<Button>(form, "btnShowHistory").PerformClick();
        Assert.Equal(3, Listed(Ui.VisiblePopup()!).Length);
    });

    [Fact]
    public void EnterPastesIntoWindowInFrontAndRestoresClipboard() => Ui.WithForm1(form =>
    {
        var keys = "";
        var box = new TextBox { Multiline = true, Dock = DockStyle.Fill };
        box.KeyDown += (_, e) => keys += "[" + e.KeyData + "]";
        using var target = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(600, 500) };
        target.Controls.Add(box);
        target.Show();
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        // The added entry is not put on the clipboard. The outside write of "earlier" is captured
        // by the monitor, giving two entries with "earlier" newest.
        history.TryAdd("to insert", copyToClipboard: false);
        Clipboard.SetText("earlier");
        Assert.True(Ui.Pump(() => history.Count == 2));
        NativeMethods.SetForegroundWindow(target.Handle);
        Ui.Pump(() => false, 200);

        Ui.Control<Button>(form, "btnShowHistory").PerformClick();
        var popup = Focus(Ui.VisiblePopup());
        // Two Down presses must end on the second row, "to insert", below the newer "earlier".
        Ui.Press(VK_DOWN);
        Ui.Press(VK_DOWN);
        Ui.Pump(() => false, 200);
        Assert.Equal("to insert", ((ClipboardHistoryItem)Ui.Field<ListBox>(popup, "_listBox").SelectedItem).Text);
        Ui.Press(VK_RETURN);

        // Enter must send Ctrl+V to the target box, bring the target back to the front, hide the
        // popup and leave "earlier" on the clipboard. The history stays at two, so neither the
        // pasted text nor the restored clipboard was recorded.
        Assert.True(Ui.Pump(() => keys.Contains("[V, Control]")));
        Assert.Equal(target.Handle, NativeMethods.GetForegroundWindow());
        Assert.False(popup.Visible);
        Assert.Equal("earlier", Clipboard.GetText());
        Assert.True(Ui.Pump(() => !ClipboardMonitor.SuppressNextChange));
        Assert.Equal(2, history.Count);
    });

    [Fact]
    public void RightClickCopyPutsEntryOnClipboard() => Ui.WithForm1(form =>
    {
        var history = Ui.Field<ClipboardHistoryService>(form, "_history");
        history.TryAdd("copy me", copyToClipboard: false);
        history.TryAdd("newest", copyToClipboard: false);
        Ui.Control<Button>(form, "btnShowHistory").PerformClick();
        var popup = Ui.VisiblePopup()!;
        var list = Ui.Field<ListBox>(popup, "_listBox");

        // A right mouse-down on the second row is delivered through the protected OnMouseDown and
        // must open the context menu for that row. The menu's first item then copies "copy me"
        // rather than the newest entry.
        var row = list.GetItemRectangle(1);
        var click = new MouseEventArgs(MouseButtons.Right, 1, row.X + 5, row.Y + 5, 0);
        typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(list, new object[] { click });
        var menu = Ui.Field<ContextMenuStrip>(popup, "_contextMenu");
        Assert.True(menu.Visible);
        menu.Items[0].PerformClick();

        Assert.Equal("copy me", Clipboard.GetText());
    });
}
