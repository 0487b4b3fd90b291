/*
 * Exercises ClipboardHistoryService against real day files. xUnit creates a new instance for each
 * test, so the constructor's Ui.ResetData call runs before every test. A second service that calls
 * LoadPersisted acts as a restart and shows what was appended to disk. The tests check order,
 * refusals, limits, which days are loaded, search and clearing through the list that Search
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SaaS.OfficialWebSite.CopyPaste.Tests;

public class ClipboardHistoryServiceTests
{
    public ClipboardHistoryServiceTests()
    {
        Ui.ResetData();
    }

    private static string[] Texts(ClipboardHistoryService history, string keyword = "")
    {
        return history.Search(keyword).Select(item => item.Text).ToArray();
    }

    [Fact]
    public void AddedTextComesBackFromTodaysFileNewestFirst()
    {
        var history = new ClipboardHistoryService();
        Assert.True(history.TryAdd("first", copyToClipboard: false));
        // The text mixes CRLF, a literal backslash-n and a tab. The round trip therefore proves
        // that Encode escapes backslashes before line breaks and that Decode can tell a real line
        // break from the two characters \ and n.
        Assert.True(history.TryAdd("two\r\nlines\\n\twith a tab", copyToClipboard: false));

        var reloaded = new ClipboardHistoryService();
        reloaded.LoadPersisted();

        Assert.Equal(new[] { "two\r\nlines\\n\twith a tab", "first" }, Texts(reloaded));
        // Two entries give exactly two file lines because escaped line breaks never split an
        // entry.
        Assert.Equal(2, File.ReadAllLines(Ui.TodayFile).Length);
        // DisplayText turns the CRLF and the tab into single spaces but leaves the literal
        // backslash-n alone.
        Assert.Equal("two lines\\n with a tab", reloaded.Search("")[0].DisplayText);
    }

    [Fact]
    public void RefusesEmptyOversizedAndRepeatedNewest()
    {
        var history = new ClipboardHistoryService();
        Assert.True(history.TryAdd("same", copyToClipboard: false));

        Assert.False(history.TryAdd("", copyToClipboard: false));
        // Each 汉 takes three UTF-8 bytes, so 349526 characters make 1048578 bytes, just over the
        // limit. A million ASCII characters make exactly 1048576 bytes, and that text passes
        // because the check is strictly greater-than.
        Assert.False(history.TryAdd(new string('汉', 1024 * 1024 / 3 + 1), copyToClipboard: false));
        Assert.False(history.TryAdd("same", copyToClipboard: false));
        Assert.True(history.TryAdd(new string('a', 1024 * 1024), copyToClipboard: false));
        // Only "same" and the long ASCII text were stored.
        Assert.Equal(2, history.Count);
    }

    [Fact]
    public void OlderDuplicateMovesToTop()
    {
        var history = new ClipboardHistoryService();
        history.TryAdd("a", copyToClipboard: false);
        history.TryAdd("b", copyToClipboard: false);
        history.TryAdd("a", copyToClipboard: false);

        // The second "a" is not equal to the newest entry "b", so it is accepted, and the older
        // "a" is removed instead of being kept twice.
        Assert.Equal(new[] { "a", "b" }, Texts(history));
    }

    [Fact]
    public void LimitDropsOldestAtOnceAndOnAdd()
    {
        var history = new ClipboardHistoryService();
        var changes = 0;
        history.HistoryChanged += (_, _) => changes++;
        for (var i = 0; i < 5; i++)
        {
            history.TryAdd("item" + i, copyToClipboard: false);
        }

        history.Configure(3);
        Assert.Equal(new[] { "item4", "item3", "item2" }, Texts(history));
        // There are six events: five successful adds, plus one from Configure because it actually
        // trimmed two entries.
        Assert.Equal(6, changes);

        history.TryAdd("item5", copyToClipboard: false);
        Assert.Equal(new[] { "item5", "item4", "item3" }, Texts(history));
    }

    [Fact]
    public void LoadsOnlyTheLastThreeDaysOldestFirst()
    {
        Directory.CreateDirectory(Ui.HistoryDirectory);
        // Files are written for today and the three days before. Only days 0 to 2 fall within
        // PersistedDays.
        for (var day = 3; day >= 0; day--)
        {
            var file = Path.Combine(Ui.HistoryDirectory, DateTime.Today.AddDays(-day).ToString("yyyy-MM-dd") + ".txt");
            File.WriteAllText(file, "day" + day + Environment.NewLine, Encoding.UTF8);
        }

        var history = new ClipboardHistoryService();
        history.LoadPersisted();

        // day3 is never read. day2 is loaded first, so day0 ends on top.
        Assert.Equal(new[] { "day0", "day1", "day2" }, Texts(history));
    }

    [Fact]
    public void SearchIgnoresCaseAndKeepsNewestFirst()
    {
        var history = new ClipboardHistoryService();
        history.TryAdd("Hello World", copyToClipboard: false);
        history.TryAdd("other", copyToClipboard: false);
        history.TryAdd("say HELLO", copyToClipboard: false);

        // Ordinal ignore-case matching finds both spellings of hello and keeps the list order.
        Assert.Equal(new[] { "say HELLO", "Hello World" }, Texts(history, "hello"));
        Assert.Empty(Texts(history, "absent"));
    }

    [Fact]
    public void ClearEmptiesListAndRemovesFiles()
    {
        var history = new ClipboardHistoryService();
        history.TryAdd("gone", copyToClipboard: false);
        var yesterday = Path.Combine(Ui.HistoryDirectory, DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + ".txt");
        // This file was not written by the service, so the check shows that Clear deletes every
        // txt file in the folder, not only today's.
        File.WriteAllText(yesterday, "old");

        history.Clear();

        Assert.Equal(0, history.Count);
        Assert.Empty(Directory.GetFiles(Ui.HistoryDirectory));
    }
}
