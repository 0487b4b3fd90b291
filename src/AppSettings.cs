/*
 * Holds the hotkey, the history limit and the monitor switch, stored as XML in settings.xml beside
 * the executable. Load deserializes the whole object and returns a fresh default instance on any
 * exception, so a broken file acts like a missing one. Save writes the current values back, and
 * the hotkey pair is turned into display text by HotkeyHelper.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 用户设置：快捷键、历史条数上限与剪贴板监控开关，保存在程序目录的 settings.xml。
/// </summary>
public sealed class AppSettings
{
    private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

    public uint HotkeyModifiers { get; set; } = NativeMethods.MOD_CONTROL | NativeMethods.MOD_NOREPEAT;

    // 0x31 is the 1 key, so the default hotkey is Ctrl+1.
    public uint HotkeyVirtualKey { get; set; } = 0x31;

    public int MaxHistoryItems { get; set; } = 200;

    public bool MonitorClipboard { get; set; } = true;

    public static AppSettings Load()
    {
        try
        {
            using var stream = File.OpenRead(FilePath);
            return (AppSettings)new XmlSerializer(typeof(AppSettings)).Deserialize(stream);
        }
        catch (Exception)
        {
            // A missing or unreadable file gives the defaults.
            return new AppSettings();
        }
    }

    public void Save()
    {
        // File.Create truncates an existing file, so each save replaces the previous settings
        // completely.
        using var stream = File.Create(FilePath);
        new XmlSerializer(typeof(AppSettings)).Serialize(stream, this);
    }

    public string GetHotkeyDisplayText()
    {
        return HotkeyHelper.FormatHotkey(HotkeyModifiers, HotkeyVirtualKey);
    }
}
