/*
 * Shows a borderless-feeling, always-on-top popup that lists clipboard history entries filtered by
 * a search box and pastes the chosen entry into a previously captured window. ShowAtCursor records
 * the target window, reloads the list from the history service and places the form beside the
 * mouse pointer inside the current screen's work area. Typing re-queries the service on every text
 * change, arrow keys move focus between the search box and the list, and Enter or double-click
 * hands the selected text to TextPasteHelper. The form closes itself on Escape, after an insert,
 * and whenever it loses activation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste
{
    internal sealed class HistoryPopupForm : Form
    {
        private readonly ClipboardHistoryService _history;
        private readonly TextBox _txtSearch;
        private readonly ListBox _listBox;
        private readonly ContextMenuStrip _contextMenu;
        /// <summary>
        /// Handle of the window that receives the paste; set on each ShowAtCursor call and read
        /// only by OnInsertSelected.
        /// </summary>
        private IntPtr _targetWindow;

        public HistoryPopupForm(ClipboardHistoryService history)
        {
            _history = history;

            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            // Lets the form see key presses before the focused child, so Escape closes the popup
            // whether the search box or the list has focus.
            KeyPreview = true;

            Font = new Font("Microsoft YaHei UI", 9.0f);
            Text = "剪贴板历史";
            Width = 560;
            Height = 420;
            BackColor = Color.White;
            Padding = new Padding(1);

            var topBar = new Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                Text = "搜索过滤 | ↑↓ 选择 | Enter/双击插入 | Esc 关闭",
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0),
                ForeColor = Color.FromArgb(108, 117, 125),
                BackColor = Color.FromArgb(248, 249, 250)
            };

            var searchPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 44,
                Padding = new Padding(12, 8, 12, 8),
                BackColor = Color.White
            };

            _txtSearch = new TextBox
            {
                Location = new Point(0, 0),
                Width = searchPanel.Width - 25,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 37, 41),
                Font = new Font("Microsoft YaHei UI", 9.0f),
                Text = "搜索剪贴板历史..."
            };
            _txtSearch.TextChanged += (_, __) => ReloadList();
            _txtSearch.KeyDown += TxtSearch_KeyDown;

            var searchTextPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 44,
                Padding = new Padding(0, 0, 0, 0),
                BackColor = Color.White
            };
            searchTextPanel.Controls.Add(_txtSearch);
            searchPanel.Controls.Add(searchTextPanel);

            // Keeps the search box 25 pixels narrower than its panel, e.g. a 536-pixel panel gives
            // a 511-pixel box.
            searchPanel.Resize += (_, __) => _txtSearch.Width = searchPanel.Width - 25;

            _listBox = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                BorderStyle = BorderStyle.None,
                Font = new Font("Consolas", 9.0f),
                BackColor = Color.White,
                ForeColor = Color.FromArgb(33, 37, 41),
                SelectionMode = SelectionMode.One,
                ItemHeight = 28
            };
            // Owner drawing with a fixed height means ListBox_DrawItem paints every 28-pixel row;
            // DisplayMember is kept for the list's own text lookups.
            _listBox.DrawMode = DrawMode.OwnerDrawFixed;
            _listBox.DrawItem += ListBox_DrawItem;
            _listBox.DisplayMember = "DisplayText";
            _listBox.DoubleClick += OnInsertSelected;
            _listBox.KeyDown += ListBox_KeyDown;
            _listBox.MouseDown += ListBox_MouseDown;

            _contextMenu = new ContextMenuStrip();
            var copyItem = new ToolStripMenuItem("复制");
            copyItem.Click += CopyItem_Click;
            _contextMenu.Items.Add(copyItem);

            var listPadding = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 0, 10, 0),
                BackColor = Color.White
            };
            listPadding.Controls.Add(_listBox);

            // The fill panel is added first and the top bar last so docking stacks the top bar
            // above the search panel and the list takes the remaining space.
            Controls.Add(listPadding);
            Controls.Add(searchPanel);
            Controls.Add(topBar);

            KeyDown += HistoryPopupForm_KeyDown;

            // Closing on deactivation dismisses the popup as soon as the user clicks elsewhere,
            // which is why ShowWithoutActivation must stay false.
            Deactivate += (_, __) => Close();
        }

        private void ListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when the list is empty but still asked to paint, so there is no item to
            // draw.
            if (e.Index < 0) return;
            var listBox = sender as ListBox;
            var item = listBox.Items[e.Index] as ClipboardHistoryItem;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                using (var selected = new SolidBrush(Color.FromArgb(233, 236, 239)))
                {
                    e.Graphics.FillRectangle(selected, e.Bounds);
                }
            }
            else
            {
                using (var background = new SolidBrush(Color.White))
                {
                    e.Graphics.FillRectangle(background, e.Bounds);
                }
            }

            var textColor = (e.State & DrawItemState.Selected) == DrawItemState.Selected
                ? Color.FromArgb(33, 37, 41)
                : Color.FromArgb(62, 68, 71);

            // Rows that are not ClipboardHistoryItem objects are painted as blank.
            var text = item != null ? item.DisplayText : string.Empty;
            var font = listBox.Font;
            var textHeight = font.Height;
            // Centres the text vertically in the row: with a 28-pixel row and a 14-pixel font
            // height the text starts 7 pixels below the row top.
            var textY = e.Bounds.Y + (e.Bounds.Height - textHeight) / 2;

            using (var brush = new SolidBrush(textColor))
            {
                e.Graphics.DrawString(text, font, brush, new PointF(e.Bounds.X + 12, textY));
            }

            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Must be called to open the popup; the target handle is stored before anything else so an
        /// insert always pastes into the window active when the popup was requested.
        /// </summary>
        public void ShowAtCursor(IntPtr targetWindow)
        {
            _targetWindow = targetWindow;
            _txtSearch.Clear();
            // Reloads explicitly as well, since clearing an already empty search box raises no
            // TextChanged event.
            ReloadList();

            var cursor = System.Windows.Forms.Cursor.Position;
            var screen = Screen.FromPoint(cursor).WorkingArea;
            // Clamps the form inside the work area: with a right edge of 1920, width 560 and the
            // pointer at X 1800, Left becomes 1360; the following checks pin it to the left or top
            // edge if the form is larger than the screen.
            Left = Math.Min(cursor.X, screen.Right - Width);
            Top = Math.Min(cursor.Y, screen.Bottom - Height);
            if (Left < screen.Left) Left = screen.Left;
            if (Top < screen.Top) Top = screen.Top;

            Show();
            Activate();
            _txtSearch.Focus();
            if (_listBox.Items.Count > 0)
                _listBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every search text change, replacing all rows with the service's results for the
        /// current text and preselecting the first row so Enter works at once.
        /// </summary>
        private void ReloadList()
        {
            var keyword = _txtSearch.Text;
            var items = _history.Search(keyword);
            _listBox.BeginUpdate();
            _listBox.Items.Clear();
            foreach (var item in items)
                _listBox.Items.Add(item);
            _listBox.EndUpdate();

            if (_listBox.Items.Count > 0)
                _listBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Down or Enter moves focus into the list without inserting; Enter typed in the search box
        /// therefore needs a second press in the list to paste.
        /// </summary>
        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Return)
            {
                if (_listBox.Items.Count > 0)
                {
                    _listBox.Focus();
                    if (_listBox.SelectedIndex < 0)
                        _listBox.SelectedIndex = 0;
                }
                if (e.KeyCode == Keys.Down)
                    e.Handled = true;
            }
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                OnInsertSelected(sender, e);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up && _listBox.SelectedIndex <= 0)
            {
                _txtSearch.Focus();
                _txtSearch.SelectionStart = _txtSearch.Text.Length;
                e.Handled = true;
            }
        }

        private void HistoryPopupForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the popup in every case, even when no row is selected.
        /// </summary>
        private void OnInsertSelected(object sender, EventArgs e)
        {
            var item = _listBox.SelectedItem as ClipboardHistoryItem;
            if (item != null)
            {
                // The popup is hidden first so it no longer sits on top when the paste brings the
                // target window forward.
                Hide();
                TextPasteHelper.PasteToWindow(_targetWindow, item.Text);
            }
            Close();
        }

        private void ListBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns a negative value over empty space below the last row, in
                // which case no menu is shown.
                var idx = _listBox.IndexFromPoint(e.Location);
                if (idx >= 0)
                {
                    // Selecting the row under the pointer makes the Copy command act on the row
                    // that was right-clicked.
                    _listBox.SelectedIndex = idx;
                    _contextMenu.Show(_listBox, e.Location);
                }
            }
        }

        private void CopyItem_Click(object sender, EventArgs e)
        {
            var item = _listBox.SelectedItem as ClipboardHistoryItem;
            if (item != null)
                Clipboard.SetText(item.Text);
        }

        /// <summary>
        /// The popup must take activation when shown so that keyboard input reaches the search box
        /// and Deactivate can fire later.
        /// </summary>
        protected override bool ShowWithoutActivation => false;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryPopupForm));
            this.SuspendLayout();
            // 
            // HistoryPopupForm
            // 
            this.ClientSize = new System.Drawing.Size(282, 253);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "HistoryPopupForm";
            this.ResumeLayout(false);
        }
    }
}
