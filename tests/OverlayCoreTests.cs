using System.Collections.Generic;
using Xunit;

namespace RalraVo.MiraNotes.Tests
{
    public class OverlayCoreTests
    {
        [Fact]
        public void PaginateCutsTheNoteIntoPagesOfWhatFits()
        {
            List<string> pages = OverlayCore.Paginate("  abcdefg \n", text => 3);
            Assert.Equal(new[] { "abc", "def", "g" }, pages);
        }
    }
}
