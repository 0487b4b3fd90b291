using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 剪贴板历史：内存中最新在前，并按天追加写入程序目录 History 下的 yyyy-MM-dd.txt。
/// </summary>
internal sealed class ClipboardHistoryService
{
    private const int MaxTextBytes = 1024 * 1024;
    public const int PersistedDays = 3;

    private static readonly string HistoryDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "History");

    private readonly object _sync = new();
    private readonly List<ClipboardHistoryItem> _items = new();
    private int _maxItems = 200;

    public event EventHandler? HistoryChanged;

    public int Count
    {
        get
        {
            lock (_sync)
            {
                return _items.Count;
            }
        }
    }

    /// <summary>
    /// Loads the files of today and the days before it, oldest first, so the newest entry ends
    /// on top; the limit is left to the Configure call that follows.
    /// </summary>
    public void LoadPersisted()
    {
        lock (_sync)
        {
            for (var day = PersistedDays - 1; day >= 0; day--)
            {
                var path = GetFilePath(DateTime.Today.AddDays(-day));
                if (!File.Exists(path))
                {
                    continue;
                }

                foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    if (line.Length > 0)
                    {
                        MoveToTop(Decode(line));
                    }
                }
            }
        }

        HistoryChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Configure(int max)
    {
        bool trimmed;
        lock (_sync)
        {
            _maxItems = max;
            trimmed = Trim();
        }

        if (trimmed)
        {
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Adds text as the newest entry and appends it to today's file; empty text, text over 1 MB
    /// and text equal to the newest entry are refused.
    /// </summary>
    public bool TryAdd(string text, bool copyToClipboard)
    {
        if (string.IsNullOrEmpty(text) || Encoding.UTF8.GetByteCount(text) > MaxTextBytes)
        {
            return false;
        }

        lock (_sync)
        {
            if (_items.Count > 0 && _items[0].Text == text)
            {
                return false;
            }

            MoveToTop(text);
            Trim();
            Directory.CreateDirectory(HistoryDirectory);
            File.AppendAllText(GetFilePath(DateTime.Today), Encode(text) + Environment.NewLine, Encoding.UTF8);
        }

        if (copyToClipboard)
        {
            // Set before the write so the monitor does not record this text a second time.
            ClipboardMonitor.SuppressNextChange = true;
            Clipboard.SetText(text, TextDataFormat.UnicodeText);
        }

        HistoryChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// 清空全部剪贴板历史：the list and every history txt file.
    /// </summary>
    public void Clear()
    {
        lock (_sync)
        {
            _items.Clear();
            if (Directory.Exists(HistoryDirectory))
            {
                foreach (var file in Directory.GetFiles(HistoryDirectory, "*.txt"))
                {
                    File.Delete(file);
                }
            }
        }

        HistoryChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns the entries containing keyword (case-insensitive), newest first; an empty keyword
    /// returns all of them.
    /// </summary>
    public List<ClipboardHistoryItem> Search(string keyword)
    {
        lock (_sync)
        {
            return _items
                .Where(item => string.IsNullOrEmpty(keyword) || item.Text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }
    }

    private void MoveToTop(string text)
    {
        // An older equal entry moves up instead of being kept twice.
        _items.RemoveAll(item => item.Text == text);
        _items.Insert(0, new ClipboardHistoryItem(text));
    }

    private bool Trim()
    {
        if (_items.Count <= _maxItems)
        {
            return false;
        }

        _items.RemoveRange(_maxItems, _items.Count - _maxItems);
        return true;
    }

    private static string GetFilePath(DateTime day)
    {
        return Path.Combine(HistoryDirectory, day.ToString("yyyy-MM-dd") + ".txt");
    }

    // One entry a line: backslashes and line breaks are escaped, so text with line breaks comes
    // back whole.
    private static string Encode(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    private static string Decode(string line)
    {
        return Regex.Replace(line, @"\\(.)", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
    }
}
