/*
 * Runs the overlay as an application context with no main form: the constructor builds a toolbar
 * and a layered note window, wires both the toolbar buttons and a tray icon menu to the same
 * handler methods, and restores the saved anchor point. Every toggle, page change and edit ends in
 * RefreshOverlay, which works out what the bar and note show from three flags: overlayHidden,
 * textHidden and editing. Dragging the toolbar grip moves the shared anchor, and the note is
 * positioned from it below the bar. Position, tint and text size go back through Preferences.
 * NoteEditor is a modal dialog whose text replaces the note when it closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RalraVo.MiraNotes
{
    /// <summary>
    /// As an ApplicationContext it keeps the message loop running until ExitThread, which the Quit
    /// tray item calls.
    /// </summary>
    internal sealed class MiraNotesOverlay : ApplicationContext
    {
        readonly Preferences prefs;
        readonly Size noteSize;
        readonly int gap;
        readonly LayeredNote note;
        readonly Toolbar bar;
        readonly NotifyIcon tray;
        readonly Icon icon;
        readonly ContextMenuStrip trayMenu;
        readonly ToolStripMenuItem hideNote;
        readonly ToolStripMenuItem hideAll;
        readonly ToolStripMenuItem appearance;
        /// <summary>
        /// Top-left of the whole overlay in screen coordinates. The note starts BarHeight plus gap
        /// below it.
        /// </summary>
        Point anchor;
        /// <summary>
        /// Cursor position in screen coordinates when a drag began, or null when no drag is in
        /// progress. MoveDrag and FinishDrag check it so they ignore stray mouse events.
        /// </summary>
        Point? dragCursor;
        /// <summary>
        /// Anchor at drag start. Each move is computed from this fixed origin, so rounding or
        /// missed events never build up an error.
        /// </summary>
        Point dragAnchor;
        int page;
        /// <summary>
        /// textHidden hides only the note, overlayHidden hides the bar and the note, and editing
        /// hides both and blocks the toggles while the editor dialog is open.
        /// </summary>
        bool textHidden;
        bool overlayHidden;
        bool editing;

        internal MiraNotesOverlay(Preferences prefs)
        {
            this.prefs = prefs;
            float scale;
            // Screen DPI relative to 96, clamped to 1..4. For example, 144 DPI gives 1.5, a
            // 588×258 note and a gap of Math.Round(7.5) = 8.
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero)) scale = Math.Max(1f, Math.Min(4f, graphics.DpiX / 96f));

            noteSize = new Size((int)Math.Round(392f * scale), (int)Math.Round(172f * scale));
            gap = (int)Math.Round(5f * scale);
            bar = new Toolbar(scale);
            note = new LayeredNote(noteSize, scale);
            bar.Grip.MouseDown += BeginDrag;
            bar.Grip.MouseMove += MoveDrag;
            bar.Grip.MouseUp += FinishDrag;
            // If capture is lost mid-drag, for example when another window takes the mouse, the
            // drag still ends so the anchor is fitted and saved.
            bar.Grip.MouseCaptureChanged += delegate { if (!bar.Grip.Capture && dragCursor.HasValue) EndDrag(); };
            bar.Visibility.Click += delegate { ToggleNotes(); };
            bar.Edit.Click += delegate { EditNotes(); };
            bar.Appearance.Click += delegate { OpenAppearance(); };
            bar.Previous.Click += delegate { SetPage(page - 1); };
            bar.Next.Click += delegate { SetPage(page + 1); };

            // The fallback is a clone because Dispose disposes icon, and the shared SystemIcons
            // instance must not be disposed.
            icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? (Icon)SystemIcons.Application.Clone();
            trayMenu = new ContextMenuStrip();
            hideNote = Item("Hide notes", ToggleNotes);
            hideAll = Item("Hide entire overlay", ToggleOverlay);
            appearance = new ToolStripMenuItem("Appearance");
            trayMenu.Items.AddRange(new ToolStripItem[]
            {
                hideNote, hideAll, Item("Edit notes", EditNotes), appearance,
                new ToolStripSeparator(), Item("Quit MiraNotes", ExitThread)
            });
            // The Appearance submenu is rebuilt on every opening so its check marks match the
            // current preferences.
            trayMenu.Opening += delegate { PopulateAppearance(appearance.DropDownItems); };
            tray = new NotifyIcon
            {
                Icon = icon,
                Text = "MiraNotes by RalraVo",
                ContextMenuStrip = trayMenu,
                Visible = true
            };
            tray.MouseDoubleClick += delegate(object sender, MouseEventArgs args)
            {
                if (args.Button == MouseButtons.Left) ShowAll();
            };

            anchor = prefs.Anchor ?? DefaultAnchor();
            Fit();
            // Pages must exist before RefreshOverlay, because SetState and Display read
            // note.Pages.
            note.Reflow(prefs.Note, prefs.FontSize);
            RefreshOverlay();
            // Removed in Dispose. A static event would otherwise keep this instance alive.
            SystemEvents.DisplaySettingsChanged += DisplayChanged;
        }

        Point NoteOrigin { get { return new Point(anchor.X, anchor.Y + bar.BarHeight + gap); } }
        Size CompleteSize { get { return new Size(noteSize.Width, bar.BarHeight + gap + noteSize.Height); } }

        Point DefaultAnchor()
        {
            // Uses the screen under the cursor. The overlay is centred horizontally 75 px below
            // the top of the working area: on a 1920-wide area starting at 0 with a 392-wide note,
            // x is 764.
            Rectangle work = Screen.FromPoint(Control.MousePosition).WorkingArea;
            return new Point(work.Left + (work.Width - noteSize.Width) / 2, work.Top + 75);
        }

        void Fit()
        {
            // The screen is chosen by the middle of the bar row, so an overlay spanning two
            // monitors stays on the one holding its toolbar.
            Point center = new Point(anchor.X + noteSize.Width / 2, anchor.Y + bar.BarHeight / 2);
            anchor = OverlayCore.KeepOnScreen(anchor, Screen.FromPoint(center).WorkingArea, CompleteSize);
        }

        void DisplayChanged(object sender, EventArgs args)
        {
            if (!bar.IsHandleCreated || bar.IsDisposed) return;
            // BeginInvoke runs the refit on the bar's UI thread. That needs a live handle, which
            // the check above ensures.
            bar.BeginInvoke((Action)delegate { Fit(); Place(); });
        }

        void Place()
        {
            // Only moves windows and never shows or hides them, so it is cheap enough to call on
            // every drag step. The note moves only when it is actually visible.
            if (bar.Visible) bar.Place(anchor.X + noteSize.Width, anchor.Y);
            if (!overlayHidden && !textHidden && !editing) note.Move(NoteOrigin);
        }

        void RefreshOverlay()
        {
            // The only place where visibility is derived from the three flags. Callers change
            // flags and then call this.
            bar.SetState(textHidden, page, note.Pages.Count);
            if (overlayHidden || editing) bar.Hide();
            else
            {
                bar.Place(anchor.X + noteSize.Width, anchor.Y);
                if (!bar.Visible) bar.Show();
            }
            if (overlayHidden || textHidden || editing) note.Hide();
            else note.Display(NoteOrigin, page, prefs.Tint, prefs.FontSize);
            // Says "Show notes" whenever the notes are not visible, whether only the text is
            // hidden or the whole overlay.
            hideNote.Text = textHidden || overlayHidden ? "Show notes" : "Hide notes";
            hideAll.Text = overlayHidden ? "Show overlay" : "Hide entire overlay";
        }

        void BeginDrag(object sender, MouseEventArgs args)
        {
            if (args.Button != MouseButtons.Left) return;
            // Screen coordinates are used instead of args.Location because the grip moves with the
            // drag, so client coordinates would shift under the cursor.
            dragCursor = Control.MousePosition;
            dragAnchor = anchor;
            bar.Grip.Capture = true;
        }

        void MoveDrag(object sender, MouseEventArgs args)
        {
            if (!dragCursor.HasValue) return;
            Point cursor = Control.MousePosition;
            // For example, a start cursor of (500,300), a start anchor of (764,75) and a cursor
            // now at (520,290) give an anchor of (784,65).
            Point moved = new Point(dragAnchor.X + cursor.X - dragCursor.Value.X,
                dragAnchor.Y + cursor.Y - dragCursor.Value.Y);
            if (moved == anchor) return;
            anchor = moved;
            Place();
        }

        void FinishDrag(object sender, MouseEventArgs args)
        {
            if (args.Button != MouseButtons.Left || !dragCursor.HasValue) return;
            EndDrag();
        }

        void EndDrag()
        {
            dragCursor = null;
            bar.Grip.Capture = false;
            // The position is fitted to the screen only when the drag ends, so the overlay may
            // pass screen edges while dragging, then is adjusted and saved.
            Fit();
            prefs.Anchor = anchor;
            prefs.SaveLayout();
            Place();
        }

        void ToggleNotes()
        {
            if (editing) return;
            // When the whole overlay is hidden, this shows everything, with textHidden false.
            // Otherwise it flips textHidden alone.
            textHidden = !overlayHidden && !textHidden;
            overlayHidden = false;
            RefreshOverlay();
        }

        void ToggleOverlay()
        {
            if (editing) return;
            overlayHidden = !overlayHidden;
            // Bringing the overlay back also reveals the notes.
            if (!overlayHidden) textHidden = false;
            RefreshOverlay();
        }

        void ShowAll()
        {
            if (editing) return;
            overlayHidden = textHidden = false;
            RefreshOverlay();
        }

        void SetPage(int value)
        {
            // Keeps Previous and Next within the current page range.
            page = OverlayCore.Clamp(value, 0, note.Pages.Count - 1);
            RefreshOverlay();
        }

        void EditNotes()
        {
            if (editing) return;
            // editing is set before the refresh so the bar and note hide while the dialog is up.
            // The finally block clears it and refreshes even if the dialog throws.
            editing = true;
            overlayHidden = textHidden = false;
            RefreshOverlay();
            try
            {
                using (var editor = new NoteEditor(prefs.Note, icon))
                {
                    editor.Location = OverlayCore.KeepOnScreen(anchor, Screen.FromPoint(anchor).WorkingArea, editor.Size);
                    if (editor.ShowDialog() == DialogResult.OK)
                    {
                        // Line endings are stored as \n, and the editor turns them back into \r\n.
                        // If saving fails, the new text is still shown for this session.
                        if (!prefs.SaveNote(editor.NoteText.Replace("\r\n", "\n")))
                            MessageBox.Show("The note is available for this session, but it couldn’t be saved to disk.",
                                "MiraNotes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The page count may shrink with the new text, so the view returns to the
                        // first page.
                        page = 0;
                        note.Reflow(prefs.Note, prefs.FontSize);
                    }
                }
            }
            finally { editing = false; RefreshOverlay(); }
        }

        static ToolStripMenuItem Item(string title, Action action)
        {
            return Item(title, action, false);
        }

        static ToolStripMenuItem Item(string title, Action action, bool selected)
        {
            // selected only sets the check mark. Clicking runs the given action.
            ToolStripMenuItem item = new ToolStripMenuItem(title) { Checked = selected };
            item.Click += delegate { action(); };
            return item;
        }

        void OpenAppearance()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            PopulateAppearance(menu.Items);
            // A new menu is built on each click, so it is disposed once closed.
            menu.Closed += delegate { menu.Dispose(); };
            menu.Show(bar.Appearance, new Point(0, bar.Appearance.Height));
        }

        void PopulateAppearance(ToolStripItemCollection items)
        {
            // Old items are removed and disposed before rebuilding, since this runs on every
            // opening.
            while (items.Count > 0)
            {
                ToolStripItem item = items[0];
                items.RemoveAt(0);
                item.Dispose();
            }
            ToolStripMenuItem tint = new ToolStripMenuItem("Background tint");
            foreach (int value in new[] { 0, 18, 32, 50 })
                tint.DropDownItems.Add(Item(value == 0 ? "Clear" : "" + value + "%", delegate
                {
                    prefs.Tint = value;
                    prefs.SaveLayout();
                    RefreshOverlay();
                }, prefs.Tint == value));
            ToolStripMenuItem sizes = new ToolStripMenuItem("Text size");
            foreach (int value in new[] { 16, 19, 23 })
                sizes.DropDownItems.Add(Item(value == 16 ? "Small" : value == 19 ? "Medium" : "Large", delegate
                {
                    prefs.FontSize = value;
                    prefs.SaveLayout();
                    // Reflows with the new size, then SetPage(page) clamps the current page to the
                    // new page count and refreshes.
                    note.Reflow(prefs.Note, value);
                    SetPage(page);
                }, prefs.FontSize == value));
            items.Add(tint);
            items.Add(sizes);
            items.Add(new ToolStripSeparator());
            items.Add(Item("Reset position", delegate
            {
                // Same steps as the end of a drag, starting from the default position.
                anchor = DefaultAnchor();
                Fit();
                prefs.Anchor = anchor;
                prefs.SaveLayout();
                Place();
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from the static event before disposing the windows that the handler
                // uses.
                SystemEvents.DisplaySettingsChanged -= DisplayChanged;
                tray.Dispose();
                trayMenu.Dispose();
                bar.Dispose();
                note.Dispose();
                icon.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Modal editor for the note text. Done returns OK, while Cancel or Esc returns Cancel.
    /// </summary>
    internal sealed class NoteEditor : Form
    {
        readonly TextBox input;

        internal string NoteText { get { return input.Text; } }

        internal NoteEditor(string note, Icon icon)
        {
            this.Text = "Edit MiraNotes";
            this.Icon = icon;
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(440, 270);
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Font;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            this.BackColor = Color.FromArgb(246, 248, 252);
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(14), ColumnCount = 1, RowCount = 3 };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(new Label { Text = "Your talking points", AutoSize = true, Margin = new Padding(3, 0, 3, 8) }, 0, 0);
            input = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                WordWrap = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                MaxLength = OverlayCore.NoteLimit,
                Font = new Font("Segoe UI", 12),
                AccessibleName = "Your talking points",
                Text = note.Replace("\r\n", "\n").Replace("\n", "\r\n")
            };
            layout.Controls.Add(input, 0, 1);
            // Controls don't dispose a Font they are given, so the editor's own font goes with it.
            Disposed += delegate { input.Font.Dispose(); };
            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                Margin = new Padding(0, 9, 0, 0),
                WrapContents = false
            };
            Button save = new Button { Text = "Done", AutoSize = true, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(save);
            buttons.Controls.Add(cancel);
            layout.Controls.Add(buttons, 0, 2);
            this.Controls.Add(layout);
            // Esc cancels. No AcceptButton is set because Enter must insert new lines, so
            // Ctrl+Enter in ProcessCmdKey saves instead.
            this.CancelButton = cancel;
            // Once shown, the caret goes to the end of the existing text.
            Shown += delegate { input.Focus(); input.SelectionStart = input.TextLength; };
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Enter))
            {
                // Setting DialogResult on a modal form closes it, and returning true stops the key
                // from reaching the TextBox.
                DialogResult = DialogResult.OK;
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
