using System.Drawing;
using System.Drawing.Drawing2D;

namespace SaaS.OfficialWebSite.CopyPaste;

internal static class TrayIconHelper
{
    /// <summary>
    /// Draws the window and tray icon in code, since no icon file ships: a blue clipboard with
    /// white text lines.
    /// </summary>
    public static Icon CreateApplicationIcon()
    {
        using var bitmap = new Bitmap(32, 32);
        using (var g = Graphics.FromImage(bitmap))
        using (var board = new SolidBrush(Color.FromArgb(52, 131, 235)))
        using (var lines = new Pen(Color.White, 2))
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);
            g.FillRectangle(board, 5, 4, 22, 26);
            g.FillRectangle(Brushes.DimGray, 11, 1, 10, 6);
            g.DrawLine(lines, 9, 13, 23, 13);
            g.DrawLine(lines, 9, 19, 23, 19);
            g.DrawLine(lines, 9, 25, 18, 25);
        }

        return Icon.FromHandle(bitmap.GetHicon());
    }
}
