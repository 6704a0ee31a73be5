/*
 * Drives a real MiraNotesOverlay through Session, one test per job: start-up, drawing, paging,
 * hiding, editing, appearance, dragging and quitting. Each test clicks buttons and tray items or
 * raises protected mouse handlers by reflection. It then checks visible state, private fields, or
 * the notes.txt and overlay.txt files that Preferences writes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RalraVo.MiraNotes.Tests
{
    /// <summary>
    /// One test a job, through MiraNotesOverlay as Program runs it.
    /// </summary>
    public class OverlayJobTests
    {
        /// <summary>
        /// The expected positions are worked out from the primary screen's working area, so these
        /// tests need a display.
        /// </summary>
        static readonly Rectangle Work = Screen.PrimaryScreen.WorkingArea;

        [Fact]
        public void StartShowsTheSavedNoteAndLayout()
        {
            // The layout lines are tint, text size, x and y, as the Appearance test shows when it
            // rewrites them.
            var session = new Session("Saved talking point", "32\n23\n300\n200");
            Toolbar bar = session.Bar;
            Assert.True(bar.Visible);
            // The bar's right edge lines up with the right edge of the 392-pixel note anchored at
            // x 300, at the same y.
            Assert.Equal(new Point(300 + 392 - bar.Width, 200), bar.Location);
            Assert.True(session.NoteShown);
            Assert.Equal(new[] { "Saved talking point" }, session.Note.Pages);
        }

        [Fact]
        public void DisplayDrawsThePageInWhiteOverTheTint()
        {
            // The test points STUB_FRAME at a fresh file and reads that file as the drawn frame
            // once the session is built.
            string frame = Path.Combine(Path.GetTempPath(), "miranotes-frame-" + Guid.NewGuid().ToString("N") + ".ppm");
            Environment.SetEnvironmentVariable("STUB_FRAME", frame);
            // The variable is cleared in finally, so a failing constructor does not leave later
            // sessions writing frames.
            try { new Session("Hello", "50\n25"); }
            finally { Environment.SetEnvironmentVariable("STUB_FRAME", null); }
            byte[] data = File.ReadAllBytes(frame);
            // The file is a binary P6 PPM, 392 by 172 pixels with a maximum value of 255, and its
            // header is 15 bytes.
            string header = "P6\n392 172\n255\n";
            Assert.Equal(header, System.Text.Encoding.ASCII.GetString(data, 0, header.Length));
            Func<int, int, string> pixel = (x, y) =>
            {
                // Pixels are three bytes each, row by row. For (385, 86) the offset is 15 + 3 *
                // (86 * 392 + 385) = 102306.
                int at = header.Length + 3 * (y * 392 + x);
                return data[at] + "," + data[at + 1] + "," + data[at + 2];
            };
            // Beside the text, the half tint (10, 17, 33 at alpha 127) shows premultiplied; the
            // text itself is white.
            Assert.Equal("5,8,16", pixel(385, 86));
            // At least one pixel anywhere in the frame must be pure white.
            Assert.Contains(Enumerable.Range(0, 392 * 172).Select(i => pixel(i % 392, i / 392)), value => value == "255,255,255");
        }

        [Fact]
        public void PagingShowsPreviousAndNextDisabledAtTheEnds()
        {
            // Forty single x characters on separate lines make a note long enough to need two or
            // more pages.
            var session = new Session(string.Join("\n", new string('x', 40).ToCharArray()));
            Toolbar bar = session.Bar;
            int count = session.Note.Pages.Count;
            Assert.True(count >= 2);
            Assert.True(bar.Previous.Visible && bar.Next.Visible);
            Assert.False(bar.Previous.Enabled);
            // Starting from page 0, count-1 clicks on Next reach the last page index.
            for (int i = 1; i < count; i++) bar.Next.PerformClick();
            Assert.Equal(count - 1, session.Page);
            Assert.False(bar.Next.Enabled);
            Assert.True(bar.Previous.Enabled);
            bar.Previous.PerformClick();
            Assert.Equal(count - 2, session.Page);
        }

        [Fact]
        public void EyeButtonAndTrayItemHideAndShowTheNotes()
        {
            var session = new Session();
            // The eye button hides only the note, so the bar stays visible.
            session.Bar.Visibility.PerformClick();
            Assert.False(session.NoteShown);
            Assert.True(session.Bar.Visible);
            // While the notes are hidden, the tray item reads "Show notes", and clicking it brings
            // them back with the Eye glyph.
            Assert.Equal("Show notes", session.Tray("Show notes").Text);
            session.Tray("Show notes").PerformClick();
            Assert.True(session.NoteShown);
            Assert.Equal(Toolbar.Glyph.Eye, session.Bar.Visibility.Symbol);
        }

        [Fact]
        public void TrayHidesTheWholeOverlayAndDoubleClickShowsIt()
        {
            var session = new Session();
            session.Tray("Hide entire overlay").PerformClick();
            Assert.False(session.Bar.Visible);
            Assert.False(session.NoteShown);
            // A right-button double-click leaves the overlay hidden, and only a left double-click
            // restores both the bar and the note.
            Session.Raise(session.Field<NotifyIcon>("tray"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Right, 2, 0, 0, 0));
            Assert.False(session.Bar.Visible);
            Session.Raise(session.Field<NotifyIcon>("tray"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.True(session.Bar.Visible);
            Assert.True(session.NoteShown);
            Assert.Equal("Hide entire overlay", session.Tray("Hide entire overlay").Text);
        }

        [Fact]
        public void EditorDoneSavesTheNoteAndCancelKeepsIt()
        {
            var session = new Session(string.Join("\n", new string('x', 40).ToCharArray()));
            // The test moves to page 1 first, so that saving is seen to reset the page to 0.
            session.Bar.Next.PerformClick();
            bool barShownWhileEditing = true;
            // The editor is modal, so the action is scheduled before the click and then runs from
            // inside the editor's loop.
            Session.WhenEditorOpens(editor =>
            {
                barShownWhileEditing = session.Bar.Visible;
                Session.Find<TextBox>(editor, box => true).Text = "First\r\nSecond";
                Session.Find<Button>(editor, button => button.Text == "Done").PerformClick();
            });
            session.Bar.Edit.PerformClick();
            Assert.False(barShownWhileEditing);
            // The CR LF typed in the box is saved as a bare LF.
            Assert.Equal("First\nSecond", File.ReadAllText(Path.Combine(session.Folder, "notes.txt")));
            Assert.Equal(new[] { "First\nSecond" }, session.Note.Pages);
            Assert.Equal(0, session.Page);
            Assert.True(session.Bar.Visible && session.NoteShown);

            Session.WhenEditorOpens(editor =>
            {
                Session.Find<TextBox>(editor, box => true).Text = "Thrown away";
                Session.Find<Button>(editor, button => button.Text == "Cancel").PerformClick();
            });
            // Cancel is reached through the tray's Edit notes item, and both the file and the
            // pages stay as they were.
            session.Tray("Edit notes").PerformClick();
            Assert.Equal("First\nSecond", File.ReadAllText(Path.Combine(session.Folder, "notes.txt")));
            Assert.Equal(new[] { "First\nSecond" }, session.Note.Pages);
        }

        [Fact]
        public void AppearanceSetsTintTextSizeAndResetsPosition()
        {
            // Four hundred x characters give several pages, so a larger text size can be seen to
            // add pages.
            var session = new Session(new string('x', 400), "18\n19\n10\n10");
            int pages = session.Note.Pages.Count;
            session.Tray("Appearance", "Background tint", "50%").PerformClick();
            Assert.Equal("50\n19\n10\n10", session.Layout);
            session.Tray("Appearance", "Text size", "Large").PerformClick();
            // Large sets the text size to 23 and keeps the tint at 50.
            Assert.StartsWith("50\n23\n", session.Layout);
            Assert.True(session.Note.Pages.Count > pages);
            Assert.True(session.Tray("Appearance", "Text size", "Large").Checked);
            session.Tray("Appearance", "Reset position").PerformClick();
            // Reset position centres the 392-pixel note across the working area and puts it 75
            // pixels below the top.
            int x = Work.Left + (Work.Width - 392) / 2;
            Assert.Equal("50\n23\n" + x + "\n" + (Work.Top + 75), session.Layout);
        }

        [Fact]
        public void DragMovesTheOverlayKeepsItOnScreenAndSavesIt()
        {
            var session = new Session(null, "18\n19\n100\n100");
            Control grip = session.Bar.Grip;
            // The cursor moves from (Left+10, Top+10) to (Right-1, Top+30), a shift of Width-11
            // across and 20 down.
            Cursor.Position = new Point(Work.Left + 10, Work.Top + 10);
            Session.Raise(grip, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Cursor.Position = new Point(Work.Right - 1, Work.Top + 30);
            Session.Raise(grip, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            // During the move the anchor follows the cursor without clamping, so x goes past the
            // screen.
            Assert.Equal(new Point(100 + Work.Width - 11, 120), session.Field<Point>("anchor"));
            Session.Raise(grip, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            // On release, x is clamped to 5 pixels inside the right edge and the layout is saved.
            Assert.Equal("18\n19\n" + (Work.Right - 392 - 5) + "\n120", session.Layout);
        }

        [Fact]
        public void QuitEndsTheMessageLoop()
        {
            var session = new Session();
            bool quit = false;
            // A Forms timer ticks only on the message loop, so the Quit click happens after
            // Application.Run starts.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate { timer.Dispose(); quit = true; session.Tray("Quit MiraNotes").PerformClick(); };
            timer.Start();
            // If Quit does not end the loop, the guard ends it after 5 seconds and clears quit, so
            // the test fails instead of hanging.
            var guard = new Timer { Interval = 5000 };
            guard.Tick += delegate { guard.Dispose(); quit = false; Application.ExitThread(); };
            guard.Start();
            Application.Run(session.Overlay);
            guard.Dispose();
            Assert.True(quit);
        }
    }
}
