/*
 * Checks OverlayCore's pure helpers: paging a note by a fit measure, clamping a value, and keeping
 * a window inside a working area. Each paging test passes a lambda as the fit measure, so the page
 * size is fixed without any drawing.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace RalraVo.MiraNotes.Tests
{
    public class OverlayCoreTests
    {
        [Fact]
        public void PaginateCutsTheNoteIntoPagesOfWhatFits()
        {
            // With a fit of 3 on every call, the test expects the outer spaces and newline trimmed
            // away and "abcdefg" cut into pages of 3, 3 and 1 characters.
            List<string> pages = OverlayCore.Paginate("  abcdefg \n", text => 3);
            Assert.Equal(new[] { "abc", "def", "g" }, pages);
        }

        [Fact]
        public void PaginateGivesAnEmptyNoteItsHint()
        {
            // A note of only whitespace still yields one page holding the hint, even when the fit
            // is 0.
            Assert.Equal(new[] { "Click the pencil to add notes." }, OverlayCore.Paginate(" \r\n ", text => 0));
        }

        /// <summary>
        /// With a fit of 3, "ab\r" would split the CR LF pair, so the first page stops at "ab".
        /// With a fit of 1, the pair and the surrogate pair each still come out as one
        /// two-character page, over the fit.
        /// </summary>
        [Theory]
        [InlineData("ab\r\ncd", 3, new[] { "ab", "\r\nc", "d" })]
        [InlineData("ab\r\ncd", 1, new[] { "a", "b", "\r\n", "c", "d" })]
        [InlineData("a\uD83D\uDE00b", 2, new[] { "a", "\uD83D\uDE00", "b" })]
        [InlineData("\uD83D\uDE00b", 1, new[] { "\uD83D\uDE00", "b" })]
        public void PaginateNeverSplitsACrLfOrASurrogatePair(string note, int fit, string[] pages)
        {
            Assert.Equal(pages, OverlayCore.Paginate(note, text => fit));
        }

        /// <summary>
        /// The last row has low 5 above high 3 and expects 5, so low wins when the range is
        /// inverted.
        /// </summary>
        [Theory]
        [InlineData(4, 5, 9, 5)]
        [InlineData(10, 5, 9, 9)]
        [InlineData(7, 5, 3, 5)]
        public void ClampKeepsTheValueInRangeAndLowWins(int value, int low, int high, int expected)
        {
            Assert.Equal(expected, OverlayCore.Clamp(value, low, high));
        }

        [Fact]
        public void KeepOnScreenLeavesAFivePixelMarginAndPinsOversizeWindowsTopLeft()
        {
            // The area spans x 100 to 900 and y 50 to 650. A 200x100 window at (5000, 5000) lands
            // at 900-5-200 = 695 and 650-5-100 = 545. A 900x700 window cannot fit and is pinned at
            // (105, 55).
            var area = new Rectangle(100, 50, 800, 600);
            Assert.Equal(new Point(105, 55), OverlayCore.KeepOnScreen(new Point(-500, 0), area, new Size(200, 100)));
            Assert.Equal(new Point(695, 545), OverlayCore.KeepOnScreen(new Point(5000, 5000), area, new Size(200, 100)));
            Assert.Equal(new Point(300, 200), OverlayCore.KeepOnScreen(new Point(300, 200), area, new Size(200, 100)));
            Assert.Equal(new Point(105, 55), OverlayCore.KeepOnScreen(new Point(300, 200), area, new Size(900, 700)));
        }
    }
}
