using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste;

public partial class Form1
{
    private IContainer components = null;
    private Label lblHotkey = null!;
    private TextBox txtHotkey = null!;
    private Button btnSetHotkey = null!;
    private CheckBox chkMonitor = null!;
    private Label lblMaxHistory = null!;
    private NumericUpDown numMaxHistory = null!;
    private Button btnClearHistory = null!;
    private Label lblStatus = null!;
    private Label lblCount = null!;
    private Button btnShowHistory = null!;
    private NotifyIcon notifyIcon = null!;
    private ContextMenuStrip contextMenuStrip = null!;
    private ToolStripMenuItem menuShowHistory = null!;
    private ToolStripMenuItem menuShowSettings = null!;
    private ToolStripMenuItem menuAbout = null!;
    private ToolStripSeparator toolStripSeparator1 = null!;
    private ToolStripMenuItem menuExit = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lblHotkey = new Label();
        txtHotkey = new TextBox();
        btnSetHotkey = new Button();
        chkMonitor = new CheckBox();
        lblMaxHistory = new Label();
        numMaxHistory = new NumericUpDown();
        btnClearHistory = new Button();
        lblStatus = new Label();
        lblCount = new Label();
        btnShowHistory = new Button();
        notifyIcon = new NotifyIcon(components);
        contextMenuStrip = new ContextMenuStrip(components);
        menuShowHistory = new ToolStripMenuItem();
        menuShowSettings = new ToolStripMenuItem();
        menuAbout = new ToolStripMenuItem();
        toolStripSeparator1 = new ToolStripSeparator();
        menuExit = new ToolStripMenuItem();
        ((ISupportInitialize) numMaxHistory).BeginInit();
        contextMenuStrip.SuspendLayout();
        SuspendLayout();
        // 
        // lblHotkey
        // 
        lblHotkey.AutoSize = true;
        lblHotkey.Location = new Point(32, 30);
        lblHotkey.Margin = new Padding(4, 0, 4, 0);
        lblHotkey.Name = "lblHotkey";
        lblHotkey.Size = new Size(127, 15);
        lblHotkey.TabIndex = 0;
        lblHotkey.Text = "弹出历史快捷键：";
        // 
        // txtHotkey
        // 
        txtHotkey.BorderStyle = BorderStyle.FixedSingle;
        txtHotkey.Location = new Point(191, 25);
        txtHotkey.Margin = new Padding(4);
        txtHotkey.Name = "txtHotkey";
        txtHotkey.ReadOnly = true;
        txtHotkey.Size = new Size(143, 25);
        txtHotkey.TabIndex = 1;
        txtHotkey.Text = "Ctrl+1";
        txtHotkey.BackColor = Color.White;
        txtHotkey.ForeColor = Color.FromArgb(33, 37, 41);
        // 
        // btnSetHotkey
        // 
        btnSetHotkey.FlatStyle = FlatStyle.Flat;
        btnSetHotkey.Location = new Point(339, 22);
        btnSetHotkey.Margin = new Padding(4);
        btnSetHotkey.Name = "btnSetHotkey";
        btnSetHotkey.Size = new Size(125, 31);
        btnSetHotkey.TabIndex = 2;
        btnSetHotkey.Text = "设置快捷键";
        btnSetHotkey.UseVisualStyleBackColor = true;
        btnSetHotkey.BackColor = Color.White;
        btnSetHotkey.ForeColor = Color.FromArgb(52, 131, 235);
        btnSetHotkey.FlatAppearance.BorderColor = Color.FromArgb(52, 131, 235);
        btnSetHotkey.FlatAppearance.BorderSize = 1;
        btnSetHotkey.Click += btnSetHotkey_Click;
        // 
        // chkMonitor
        // 
        chkMonitor.AutoSize = true;
        chkMonitor.Checked = true;
        chkMonitor.CheckState = CheckState.Checked;
        chkMonitor.Location = new Point(35, 78);
        chkMonitor.Margin = new Padding(4);
        chkMonitor.Name = "chkMonitor";
        chkMonitor.Size = new Size(340, 19);
        chkMonitor.TabIndex = 3;
        chkMonitor.Text = "自动监控剪贴板文本（≤1MB，按天写入 txt）";
        chkMonitor.UseVisualStyleBackColor = true;
        chkMonitor.CheckedChanged += chkMonitor_CheckedChanged;
        // 
        // lblMaxHistory
        // 
        lblMaxHistory.AutoSize = true;
        lblMaxHistory.Location = new Point(32, 120);
        lblMaxHistory.Margin = new Padding(4, 0, 4, 0);
        lblMaxHistory.Name = "lblMaxHistory";
        lblMaxHistory.Size = new Size(112, 15);
        lblMaxHistory.TabIndex = 4;
        lblMaxHistory.Text = "历史条数上限：";
        // 
        // numMaxHistory
        // 
        numMaxHistory.BorderStyle = BorderStyle.FixedSingle;
        numMaxHistory.Location = new Point(191, 115);
        numMaxHistory.Margin = new Padding(4);
        numMaxHistory.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
        numMaxHistory.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        numMaxHistory.Name = "numMaxHistory";
        numMaxHistory.Size = new Size(107, 25);
        numMaxHistory.TabIndex = 5;
        numMaxHistory.Value = new decimal(new int[] { 200, 0, 0, 0 });
        numMaxHistory.BackColor = Color.White;
        numMaxHistory.ValueChanged += numMaxHistory_ValueChanged;
        // 
        // btnClearHistory
        // 
        btnClearHistory.FlatStyle = FlatStyle.Flat;
        btnClearHistory.Location = new Point(331, 112);
        btnClearHistory.Margin = new Padding(4);
        btnClearHistory.Name = "btnClearHistory";
        btnClearHistory.Size = new Size(133, 31);
        btnClearHistory.TabIndex = 6;
        btnClearHistory.Text = "清空历史";
        btnClearHistory.UseVisualStyleBackColor = true;
        btnClearHistory.BackColor = Color.White;
        btnClearHistory.ForeColor = Color.FromArgb(220, 53, 69);
        btnClearHistory.FlatAppearance.BorderColor = Color.FromArgb(220, 53, 69);
        btnClearHistory.FlatAppearance.BorderSize = 1;
        btnClearHistory.Click += btnClearHistory_Click;
        // 
        // lblStatus
        // 
        lblStatus.AutoSize = true;
        lblStatus.ForeColor = Color.Green;
        lblStatus.Location = new Point(32, 165);
        lblStatus.Margin = new Padding(4, 0, 4, 0);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(187, 15);
        lblStatus.TabIndex = 7;
        lblStatus.Text = "运行中，已最小化到托盘。";
        // 
        // lblCount
        // 
        lblCount.AutoSize = true;
        lblCount.Location = new Point(32, 198);
        lblCount.Margin = new Padding(4, 0, 4, 0);
        lblCount.Name = "lblCount";
        lblCount.Size = new Size(90, 15);
        lblCount.TabIndex = 8;
        lblCount.Text = "历史条数：0";
        // 
        // btnShowHistory
        // 
        btnShowHistory.FlatStyle = FlatStyle.Flat;
        btnShowHistory.Location = new Point(334, 186);
        btnShowHistory.Margin = new Padding(4);
        btnShowHistory.Name = "btnShowHistory";
        btnShowHistory.Size = new Size(130, 37);
        btnShowHistory.TabIndex = 9;
        btnShowHistory.Text = "立即弹出历史";
        btnShowHistory.UseVisualStyleBackColor = true;
        btnShowHistory.BackColor = Color.FromArgb(52, 131, 235);
        btnShowHistory.ForeColor = Color.White;
        btnShowHistory.FlatAppearance.BorderSize = 0;
        btnShowHistory.Click += btnShowHistory_Click;
        // 
        // notifyIcon
        // 
        notifyIcon.ContextMenuStrip = contextMenuStrip;
        notifyIcon.Text = "剪贴板历史";
        notifyIcon.Visible = true;
        notifyIcon.DoubleClick += notifyIcon_DoubleClick;
        // 
        // contextMenuStrip
        // 
        contextMenuStrip.ImageScalingSize = new Size(20, 20);
        contextMenuStrip.Items.AddRange(new ToolStripItem[] { menuShowHistory, menuShowSettings, menuAbout, toolStripSeparator1, menuExit });
        contextMenuStrip.Name = "contextMenuStrip";
        contextMenuStrip.Size = new Size(139, 82);
        // 
        // menuShowHistory
        // 
        menuShowHistory.Name = "menuShowHistory";
        menuShowHistory.Size = new Size(138, 24);
        menuShowHistory.Text = "弹出历史";
        menuShowHistory.Click += btnShowHistory_Click;
        // 
        // menuShowSettings
        // 
        menuShowSettings.Name = "menuShowSettings";
        menuShowSettings.Size = new Size(138, 24);
        menuShowSettings.Text = "设置";
        menuShowSettings.Click += menuShowSettings_Click;
        // 
        // menuAbout
        // 
        menuAbout.Name = "menuAbout";
        menuAbout.Size = new Size(138, 24);
        menuAbout.Text = "关于我们";
        menuAbout.Click += menuAbout_Click;
        // 
        // toolStripSeparator1
        // 
        toolStripSeparator1.Name = "toolStripSeparator1";
        toolStripSeparator1.Size = new Size(135, 6);
        // 
        // menuExit
        // 
        menuExit.Name = "menuExit";
        menuExit.Size = new Size(138, 24);
        menuExit.Text = "退出";
        menuExit.Click += menuExit_Click;
        // 
        // Form1
        // 
        AutoScaleDimensions = new SizeF(8F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        ClientSize = new Size(499, 249);
        Controls.Add(btnShowHistory);
        Controls.Add(lblCount);
        Controls.Add(lblStatus);
        Controls.Add(btnClearHistory);
        Controls.Add(numMaxHistory);
        Controls.Add(lblMaxHistory);
        Controls.Add(chkMonitor);
        Controls.Add(btnSetHotkey);
        Controls.Add(txtHotkey);
        Controls.Add(lblHotkey);
        Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Margin = new Padding(4);
        MaximizeBox = false;
        Name = "Form1";
        Text = "剪贴板历史记忆";
        FormClosing += Form1_FormClosing;
        Load += Form1_Load;
        Resize += Form1_Resize;
        ((ISupportInitialize) numMaxHistory).EndInit();
        contextMenuStrip.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
