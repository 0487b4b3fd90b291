namespace SaaS.OfficialWebSite.CopyPaste;

/// <summary>
/// 一条剪贴板历史。
/// </summary>
internal sealed class ClipboardHistoryItem
{
    private const int MaxDisplayLength = 120;

    public ClipboardHistoryItem(string text)
    {
        Text = text;
    }

    public string Text { get; }

    /// <summary>
    /// One line for the list: line breaks and tabs show as spaces, and long text is cut short.
    /// </summary>
    public string DisplayText
    {
        get
        {
            var line = Text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
            return line.Length <= MaxDisplayLength ? line : line.Substring(0, MaxDisplayLength) + "…";
        }
    }
}
