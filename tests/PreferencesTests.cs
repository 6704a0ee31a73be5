/*
 * Checks how Preferences reads notes.txt and overlay.txt from a fresh folder, using the defaults
 * when values are out of range, malformed or too long.
 */
using Xunit;

namespace RalraVo.MiraNotes.Tests
{
    public class PreferencesTests
    {
        static Preferences Load(string note, string layout)
        {
            return new Preferences(Session.NewFolder(note, layout));
        }

        [Fact]
        public void AnOverLongNoteIsRefusedOnLoadAndOnSave()
        {
            // A note one character over NoteLimit is replaced by the sample when loaded. Saving
            // one that long returns false and leaves Note unchanged.
            Preferences prefs = Load(new string('a', OverlayCore.NoteLimit + 1), null);
            Assert.Equal(OverlayCore.Sample, prefs.Note);
            Assert.False(prefs.SaveNote(new string('b', OverlayCore.NoteLimit + 1)));
            Assert.Equal(OverlayCore.Sample, prefs.Note);
        }

        [Theory]
        [InlineData("99\n3", 60, 14)]
        [InlineData("-4\n40", 0, 25)]
        [InlineData("x\n20", 18, 20)]
        public void TintAndTextSizeAreClamped(string layout, int tint, int fontSize)
        {
            Preferences prefs = Load(null, layout);
            Assert.Equal(tint, prefs.Tint);
            Assert.Equal(fontSize, prefs.FontSize);
        }

        [Theory]
        [InlineData("18\n19\n-100000\n100000", true)]
        [InlineData("18\n19\n100001\n0", false)]
        [InlineData("18\n19\n5\n-100001", false)]
        [InlineData("18\n19\n5", false)]
        [InlineData("18\n19\n5\n6\n7", false)]
        public void APositionIsTakenOnlyFromFourLinesWithinRange(string layout, bool taken)
        {
            Assert.Equal(taken, Load(null, layout).Anchor.HasValue);
        }

        [Fact]
        public void ALayoutOverItsByteCapKeepsTheDefaults()
        {
            // Padding the file with 260 spaces puts it over the cap, so the valid 40 and 20 are
            // ignored and the defaults of 18 and 19 remain.
            Preferences prefs = Load(null, "40\n20\n" + new string(' ', 260));
            Assert.Equal(18, prefs.Tint);
            Assert.Equal(19, prefs.FontSize);
        }
    }
}
