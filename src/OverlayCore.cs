/*
 * Holds the note length limit, the default sample note and small pure helpers for clamping,
 * keeping a window inside a screen area and splitting text into pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RalraVo.MiraNotes
{
    static class OverlayCore
    {
        internal const int NoteLimit = 20_000;

        internal const string Sample =
            "Lead with the launch story.\n" +
            "• Aligned design and engineering\n" +
            "• Shipped two weeks early\n" +
            "Ask about priorities for the first 90 days.";

        internal static int Clamp(int value, int low, int high)
        {
            // If high is below low, low wins, so Clamp(7, 5, 3) gives 5.
            return Math.Min(Math.Max(value, low), Math.Max(low, high));
        }

        internal static Point KeepOnScreen(Point anchor, Rectangle area, Size size)
        {
            // Keeps a 5 pixel margin; a window larger than the area is pinned to its left or top
            // edge plus 5.
            return new Point(
                Clamp(anchor.X, area.Left + 5, area.Right - size.Width - 5),
                Clamp(anchor.Y, area.Top + 5, area.Bottom - size.Height - 5));
        }

        internal static List<string> Paginate(string source, Func<string, int> fit)
        {
            string remaining = source.Trim();
            if (remaining.Length == 0) return new List<string> { "Click the pencil to add notes." };
            var pages = new List<string>();
            while (remaining.Length > 0)
            {
                // At least one character is taken on each pass, so the loop always ends. A cut
                // that would split a surrogate pair or a CR LF steps back one character, or
                // forward to 2 when only one fit.
                int length = Clamp(fit(remaining), 1, remaining.Length);
                if (length < remaining.Length && ((char.IsHighSurrogate(remaining[length - 1]) && char.IsLowSurrogate(remaining[length])) || (remaining[length - 1] == '\r' && remaining[length] == '\n')))
                    length = length == 1 ? 2 : length - 1;
                pages.Add(remaining.Substring(0, length));
                remaining = remaining.Substring(length);
            }
            return pages;
        }
    }
}
