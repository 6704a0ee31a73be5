/*
 * Shows a small borderless, top-most panel of flat icon buttons that never takes focus. DockButton
 * draws each icon as vector strokes on a 16 by 16 grid, scaled to the display. SetState switches
 * the eye icon, shows the page buttons only when paging applies, lays the buttons out in a row and
 * sizes the form with a rounded region to fit. Place then aligns the panel's right side with a
 * given x. The buttons are exposed as fields, and this class attaches no click handling to them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RalraVo.MiraNotes
{
    sealed class Toolbar : Form
    {
        internal enum Glyph { Grip, Eye, EyeOff, Pencil, Settings, Previous, Next }
        /// <summary>
        /// The form and every button share this background, so the flat buttons blend into the
        /// panel.
        /// </summary>
        static readonly Color PanelColor = Color.FromArgb(13, 25, 46);
        readonly float scale;
        readonly ToolTip tips = new ToolTip { InitialDelay = 350, ReshowDelay = 100 };

        internal sealed class DockButton : Button
        {
            /// <summary>
            /// Mutable so SetState can swap Eye and EyeOff; the button must be invalidated after a
            /// change.
            /// </summary>
            internal Glyph Symbol;
            readonly float scale;

            internal DockButton(Glyph symbol, float scale)
            {
                Symbol = symbol;
                this.scale = scale;
                FlatStyle = FlatStyle.Flat;
                BackColor = PanelColor;
                FlatAppearance.BorderSize = 0;
                FlatAppearance.MouseOverBackColor = Color.FromArgb(42, 62, 98);
                FlatAppearance.MouseDownBackColor = Color.FromArgb(57, 81, 125);
                TabStop = false;
                Cursor = Cursors.Hand;
            }

            protected override void OnPaint(PaintEventArgs args)
            {
                base.OnPaint(args);
                Graphics g = args.Graphics;
                GraphicsState state = g.Save();
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Centers the 16 by 16 design grid and then scales it, so a 31 by 28 button at
                // scale 1 shifts its origin by 7.5 and 6.
                g.TranslateTransform(Width / 2f - 8f * scale, Height / 2f - 8f * scale);
                g.ScaleTransform(scale, scale);
                // Disabled buttons draw in a dimmer color, which is how the page buttons show they
                // have reached an end.
                Color color = Enabled ? Color.FromArgb(233, 240, 255) : Color.FromArgb(116, 132, 159);
                using (var fill = new SolidBrush(color))
                using (var pen = new Pen(color, 1.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                {
                    switch (Symbol)
                    {
                        case Glyph.Grip:
                            for (int row = 0; row < 3; row++)
                                for (int column = 0; column < 2; column++)
                                    g.FillEllipse(fill, 4 + column * 5, 3 + row * 4, 2, 2);
                            break;
                        case Glyph.Eye: case Glyph.EyeOff:
                            using (var path = new GraphicsPath())
                            {
                                path.AddBezier(1, 8, 5, 2, 11, 2, 15, 8);
                                path.AddBezier(15, 8, 11, 14, 5, 14, 1, 8);
                                g.DrawPath(pen, path);
                            }
                            g.DrawEllipse(pen, 6, 6, 4, 4);
                            if (Symbol == Glyph.EyeOff) g.DrawLine(pen, 2, 2, 14, 14);
                            break;
                        case Glyph.Pencil:
                            g.DrawPolygon(pen, new[] { new Point(2, 14), new Point(3, 10), new Point(11, 2), new Point(14, 5), new Point(6, 13) });
                            g.DrawLine(pen, 9, 4, 12, 7);
                            break;
                        case Glyph.Settings:
                            for (int row = 0; row < 3; row++)
                            {
                                // Draws three slider lines at y 3, 8 and 13, with the middle knob
                                // at x 11 and the other two at x 5.
                                int y = 3 + row * 5, knob = row == 1 ? 11 : 5;
                                g.DrawLine(pen, 2, y, 14, y);
                                g.DrawLine(pen, knob, y - 1.8f, knob, y + 1.8f);
                            }
                            break;
                        case Glyph.Previous:
                            g.DrawLines(pen, new[] { new Point(10, 3), new Point(5, 8), new Point(10, 13) });
                            break;
                        case Glyph.Next:
                            g.DrawLines(pen, new[] { new Point(6, 3), new Point(11, 8), new Point(6, 13) });
                            break;
                    }
                }
                g.Restore(state);
            }
        }

        internal readonly DockButton Grip;
        internal readonly DockButton Visibility;
        internal readonly DockButton Edit;
        internal readonly DockButton Appearance;
        internal readonly DockButton Previous;
        internal readonly DockButton Next;
        /// <summary>
        /// The bar is 36 units high, which is 54 pixels at scale 1.5.
        /// </summary>
        internal int BarHeight { get { return Scaled(36); } }

        internal Toolbar(float scale)
        {
            this.scale = scale;
            // Layout is computed by hand through Scaled, so WinForms auto-scaling is turned off.
            AutoScaleMode = AutoScaleMode.None;
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.None;
            Text = "MiraNotes controls";
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = PanelColor;
            DoubleBuffered = true;
            Grip = Add(Glyph.Grip, "Drag to move MiraNotes");
            Grip.Cursor = Cursors.SizeAll;
            Visibility = Add(Glyph.Eye, "Hide notes");
            Edit = Add(Glyph.Pencil, "Edit notes");
            Appearance = Add(Glyph.Settings, "Appearance");
            Previous = Add(Glyph.Previous, "Previous notes page");
            Next = Add(Glyph.Next, "Next notes page");
        }

        /// <summary>
        /// Together with the NoActivate style, this keeps focus in the previously active window
        /// when the panel appears.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parameters = base.CreateParams;
                parameters.ExStyle |= Native.ToolWindow | Native.NoActivate | Native.TopMost;
                return parameters;
            }
        }

        int Scaled(int pixels)
        {
            // Rounds to whole pixels and never returns less than 1.
            return Math.Max(1, (int)Math.Round(pixels * scale));
        }

        DockButton Add(Glyph symbol, string title)
        {
            // The page buttons start hidden, and SetState shows them when there is more than one
            // page.
            var button = new DockButton(symbol, scale) { AccessibleName = title, Visible = symbol != Glyph.Previous && symbol != Glyph.Next };
            tips.SetToolTip(button, title);
            Controls.Add(button);
            return button;
        }

        internal void SetState(bool hidden, int page, int count)
        {
            string title = hidden ? "Show notes" : "Hide notes";
            Visibility.Symbol = hidden ? Glyph.EyeOff : Glyph.Eye;
            Visibility.AccessibleName = title;
            tips.SetToolTip(Visibility, title);
            Visibility.Invalidate();

            // Paging shows only while the notes are visible and there are at least two pages;
            // Previous is enabled after page 0, and Next before the last page.
            bool paged = !hidden && count > 1;
            Previous.Visible = Next.Visible = paged;
            Previous.Enabled = page > 0;
            Next.Enabled = page + 1 < count;
            var buttons = paged ? new[] { Grip, Visibility, Edit, Appearance, Previous, Next }
                : new[] { Grip, Visibility, Edit, Appearance };
            // At scale 1, four buttons of side 31 with a gap of 4 give a 132 by 36 bar with
            // buttons 28 high, and six buttons give a width of 194.
            int side = Scaled(31), gap = Scaled(4);
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].SetBounds(gap + i * side, gap, side, BarHeight - gap * 2);
            var barSize = new Size(buttons.Length * side + gap * 2, BarHeight);
            // Skips rebuilding the region when the size is unchanged and a region already exists.
            if (ClientSize == barSize && Region != null) return;
            ClientSize = barSize;
            using (GraphicsPath shape = Shape.Rounded(new RectangleF(0, 0, barSize.Width, barSize.Height), Scaled(8)))
            {
                Region old = Region;
                Region = new Region(shape);
                // The previous region is disposed only after the new one has been assigned.
                if (old != null) old.Dispose();
            }
        }

        internal void Place(int right, int top)
        {
            // Uses the current Width, so the panel lines up with the given right edge only if
            // SetState has already sized it.
            int left = right - Width;
            // Before the handle exists, setting Location is enough, because it is applied when the
            // form is created.
            if (!IsHandleCreated)
            {
                Location = new Point(left, top);
                return;
            }
            Native.SetWindowPos(Handle, Native.Top, left, top, 0, 0, 0x0001 | 0x0010 | 0x0200);
        }

        protected override void WndProc(ref Message message)
        {
            // Answers mouse activation with a fixed result instead of the default handling, in
            // step with the NoActivate style.
            if (message.Msg == Native.MouseActivate) message.Result = new IntPtr(3);
            else base.WndProc(ref message);
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip component is disposed only on explicit disposal.
            if (disposing) tips.Dispose();
            base.Dispose(disposing);
        }
    }
}
