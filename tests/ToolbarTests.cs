/*
 * Checks Toolbar.SetState at scale 1: the client size, the Next button's bounds, which buttons are
 * shown and enabled, and the eye glyph.
 */
using System.Drawing;
using Xunit;

namespace RalraVo.MiraNotes.Tests
{
    public class ToolbarTests
    {
        [Fact]
        public void SetStateLaysOutFourButtonsOrSixWhenPaging()
        {
            using (var bar = new Toolbar(1f))
            {
                // With one page, neither paging button shows and the bar is 132 by 36.
                bar.SetState(false, 0, 1);
                Assert.Equal(new Size(132, 36), bar.ClientSize);
                Assert.False(bar.Previous.Visible || bar.Next.Visible);

                bar.SetState(false, 1, 3);
                Assert.Equal(new Size(194, 36), bar.ClientSize);
                // Next sits last, 31 pixels wide from x 159, leaving 4 pixels before the 194-pixel
                // right edge.
                Assert.Equal(new Rectangle(159, 4, 31, 28), bar.Next.Bounds);
                Assert.True(bar.Previous.Enabled && bar.Next.Enabled);

                // With the first argument true, the bar shrinks back to 132 wide even with three
                // pages, and the eye shows EyeOff.
                bar.SetState(true, 1, 3);
                Assert.Equal(new Size(132, 36), bar.ClientSize);
                Assert.Equal(Toolbar.Glyph.EyeOff, bar.Visibility.Symbol);
            }
        }
    }
}
