using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste.Tests;

internal static class Ui
{
    public static readonly string DataDirectory = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string HistoryDirectory = Path.Combine(DataDirectory, "History");
    public static readonly string TodayFile = Path.Combine(HistoryDirectory, DateTime.Today.ToString("yyyy-MM-dd") + ".txt");

    /// <summary>
    /// Removes the settings file and the history folder beside the exe.
    /// </summary>
    public static void ResetData()
    {
        File.Delete(Path.Combine(DataDirectory, "settings.xml"));
        if (Directory.Exists(HistoryDirectory))
        {
            Directory.Delete(HistoryDirectory, true);
        }
    }

    /// <summary>
    /// Runs a test body on a thread of its own, single-threaded apartment as Program.Main's, so
    /// every test starts with an empty message queue; a failure is rethrown here.
    /// </summary>
    public static void Run(Action body)
    {
        Exception? error = null;
        var thread = new Thread(() =>
        {
            try
            {
                body();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// Pumps the message loop until done is true or the timeout passes, and returns done.
    /// </summary>
    public static bool Pump(Func<bool> done, int timeoutMs = 3000)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < timeoutMs)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }

        return done();
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;
    }

    public static T Control<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Creates and shows Form1 as Program does and waits for its Load.
    /// </summary>
    public static Form1 StartForm1()
    {
        var form = new Form1();
        form.Show();
        Pump(() => Field<object?>(form, "_hotkeyManager") != null);
        return form;
    }

    /// <summary>
    /// Runs body on a thread of its own with Form1 started on fresh data (after prepare, if
    /// given), and leaves through 退出 afterwards.
    /// </summary>
    public static void WithForm1(Action<Form1> body, Action? prepare = null) => Run(() =>
    {
        ResetData();
        prepare?.Invoke();
        var form = StartForm1();
        try
        {
            body(form);
        }
        finally
        {
            Exit(form);
        }
    });

    /// <summary>
    /// Leaves through the tray menu's 退出. Mono's Application.Exit closes the forms without
    /// OnFormClosed, and the process end then frees the hotkey and the monitor; the test
    /// process goes on, so they are freed here.
    /// </summary>
    public static void Exit(Form1 form)
    {
        if (!form.IsDisposed)
        {
            Field<ToolStripMenuItem>(form, "menuExit").PerformClick();
        }

        Field<GlobalHotkeyManager>(form, "_hotkeyManager").Unregister();
        Field<ClipboardMonitor>(form, "_clipboardMonitor").Uninstall();
    }

    public static HistoryPopupForm? VisiblePopup()
    {
        foreach (Form form in Application.OpenForms)
        {
            if (form is HistoryPopupForm popup && popup.Visible)
            {
                return popup;
            }
        }

        return null;
    }

    /// <summary>
    /// Presses a key combination through SendInput, the way TextPasteHelper sends Ctrl+V.
    /// </summary>
    public static void Press(params ushort[] keys)
    {
        var inputs = new NativeMethods.INPUT[keys.Length * 2];
        for (var i = 0; i < keys.Length; i++)
        {
            inputs[i] = Key(keys[i], 0);
            inputs[inputs.Length - 1 - i] = Key(keys[i], NativeMethods.KEYEVENTF_KEYUP);
        }

        NativeMethods.SendInput((uint)inputs.Length, inputs, System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.INPUT>());
    }

    private static NativeMethods.INPUT Key(ushort vk, uint flags) => new NativeMethods.INPUT
    {
        type = NativeMethods.INPUT_KEYBOARD,
        U = new NativeMethods.InputUnion { ki = new NativeMethods.KEYBDINPUT { wVk = vk, dwFlags = flags } }
    };
}
