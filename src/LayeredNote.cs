/*
 * Renders note pages as text in a borderless layered window. Reflow splits the note into pages
 * using the same font, format and text region that Display later draws with, so each page fits in
 * one window. Display renders one page into a 32-bit DIB section, pushes it to the window with
 * UpdateLayeredWindow, and shows the window the first time. The displayed flag tracks visibility,
 * so ShowWindow is called only on a change. Reflow must run before Display, because Pages starts
 * empty and Display indexes it by page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static RalraVo.MiraNotes.OverlayCore;

namespace RalraVo.MiraNotes
{
    // Every pixel in this image is premultiplied and carries its final
    // antialiased glyph alpha, so Windows composites only the visible note over
    // the actual screen for each update. Transparent surrounding pixels cannot
    // capture mouse input.
    sealed class LayeredNote : NativeWindow, IDisposable
    {
        /// <summary>
        /// Window size in pixels, fixed at construction; the bitmap, the text region and the tint
        /// shape all use it.
        /// </summary>
        readonly Size size;
        /// <summary>
        /// Factor multiplied into the margins, corner radius, shadow offset and font size.
        /// </summary>
        readonly float scale;
        bool displayed;

        /// <summary>
        /// Each Reflow replaces this list as a whole, and the page index given to Display must fall
        /// inside it.
        /// </summary>
        internal List<string> Pages { get; private set; } = new List<string>();

        internal LayeredNote(Size size, float scale)
        {
            this.size = size;
            this.scale = scale;
            CreateHandle(new CreateParams
            {
                Caption = "MiraNotes text",
                Style = unchecked((int)0x80000000),
                ExStyle = Native.ToolWindow | Native.NoActivate | Native.TopMost | Native.Layered | Native.Transparent,
                Width = size.Width,
                Height = size.Height
            });
        }

        /// <summary>
        /// Uses margins of 15 and 8 scaled units on each side, so a 400 by 200 window at scale 1
        /// gives a region at 15,8 of size 370 by 184.
        /// </summary>
        RectangleF TextRegion
        {
            get { return new RectangleF(15 * scale, 8 * scale, size.Width - 30 * scale, size.Height - 16 * scale); }
        }

        /// <summary>
        /// GenericTypographic drops the default padding, and LineLimit keeps only whole lines that
        /// fit, so the measured character counts match what Display draws.
        /// </summary>
        static StringFormat Flow()
        {
            return new StringFormat(StringFormat.GenericTypographic)
            { FormatFlags = StringFormatFlags.LineLimit };
        }

        /// <summary>
        /// The size is in pixels, points times scale, so 19 at scale 1.5 gives 28.5 pixels.
        /// </summary>
        Font FontAt(int points)
        {
            return new Font("Segoe UI Semibold", points * scale, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        internal void Reflow(string text, int fontSize)
        {
            // The 1 by 1 bitmap only supplies a Graphics with the same pixel format and text hint
            // as Display, so measurement agrees with drawing.
            using (var bitmap = new Bitmap(1, 1, PixelFormat.Format32bppPArgb))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = FontAt(fontSize))
            using (var format = Flow())
            {
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                Pages = Paginate(text, paragraph =>
                {
                    int characters, lines;
                    // The characters value is how much of the remaining text fits in the region;
                    // Paginate clamps and adjusts it.
                    graphics.MeasureString(paragraph, font, TextRegion.Size, format, out characters, out lines);
                    return characters;
                });
            }
        }

        internal void Move(Point position)
        {
            // Moves the window without redrawing it; Display also takes a position, so the next
            // redraw stays at the same place.
            Native.SetWindowPos(Handle, Native.Top, position.X, position.Y, 0, 0, 0x0001 | 0x0010 | 0x0200);
        }

        internal void Hide()
        {
            if (displayed) Native.ShowWindow(Handle, 0);
            displayed = false;
        }

        internal void Display(Point position, int page, int tint, int fontSize)
        {
            IntPtr screen = Native.GetDC(IntPtr.Zero), memory = IntPtr.Zero, bitmapHandle = IntPtr.Zero, oldHandle = IntPtr.Zero;
            try
            {
                if (screen == IntPtr.Zero) throw new InvalidOperationException("Unable to draw the note.");
                memory = Native.CreateCompatibleDC(screen);
                if (memory == IntPtr.Zero) throw new InvalidOperationException("Unable to draw the note.");
                // A negative height makes the DIB top-down, so its rows match the stride of width
                // times 4 that the wrapping Bitmap uses.
                Native.BitmapInfo header = new Native.BitmapInfo
                {
                    HeaderSize = 40,
                    Width = size.Width,
                    Height = -size.Height,
                    Planes = 1,
                    Depth = 32
                };
                IntPtr bits;
                bitmapHandle = Native.CreateDIBSection(screen, ref header, 0, out bits, IntPtr.Zero, 0);
                if (bitmapHandle == IntPtr.Zero || bits == IntPtr.Zero) throw new InvalidOperationException("Unable to draw the note bitmap.");
                oldHandle = Native.SelectObject(memory, bitmapHandle);
                if (oldHandle == IntPtr.Zero || oldHandle == new IntPtr(-1)) throw new InvalidOperationException("Unable to draw the note bitmap.");

                // GDI+ draws straight into the DIB's memory; this Bitmap does not own those bits,
                // which the finally block frees through bitmapHandle.
                using (var bitmap = new Bitmap(size.Width, size.Height, size.Width * 4, PixelFormat.Format32bppPArgb, bits))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var font = FontAt(fontSize))
                using (var format = Flow())
                using (var text = new SolidBrush(Color.White))
                using (var shadow = new SolidBrush(Color.FromArgb(178, 0, 0, 0)))
                {
                    // Clearing to transparent keeps zero alpha in every pixel that nothing covers.
                    graphics.Clear(Color.Transparent);
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    if (tint > 0)
                    {
                        // Maps the tint percent to alpha: a tint of 18 gives 255 * 18 / 100 = 45
                        // after integer division.
                        using (var tintBrush = new SolidBrush(Color.FromArgb((255 * tint) / 100, 10, 17, 33)))
                        using (var fill = Shape.Rounded(new RectangleF(0, 0, size.Width, size.Height), 13 * scale))
                            graphics.FillPath(tintBrush, fill);
                    }

                    RectangleF region = TextRegion;
                    RectangleF offset = region;
                    // The shadow is drawn first, at least one pixel lower, and then the white text
                    // is drawn over it.
                    offset.Offset(0f, Math.Max(1f, scale));
                    graphics.DrawString(Pages[page], font, shadow, offset, format);
                    graphics.DrawString(Pages[page], font, text, region, format);
                    // The synchronous flush finishes drawing into the DIB before
                    // UpdateLayeredWindow reads it through the memory DC.
                    graphics.Flush(FlushIntention.Sync);
                }

                var origin = new Native.Point32 { X = position.X, Y = position.Y };
                var visualSize = new Native.Size32 { Width = size.Width, Height = size.Height };
                var source = new Native.Point32();
                // Constant alpha stays at 255, so the opacity comes only from the per-pixel alpha
                // drawn above.
                var blend = new Native.Blend { ConstantAlpha = 255, AlphaFormat = 1 };
                if (!Native.UpdateLayeredWindow(Handle, screen, ref origin, ref visualSize,
                    memory, ref source, 0, ref blend, 0x00000002)) throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to refresh the transparent note window.");
                if (!displayed) Native.ShowWindow(Handle, 4);
                displayed = true;
            }
            finally
            {
                // Cleanup runs in this order: the original object goes back into the memory DC
                // before the DIB is deleted, then the memory DC is deleted, then the screen DC is
                // released. Each step runs only if its handle was obtained, so a failure part way
                // through still frees what was acquired.
                if (oldHandle != IntPtr.Zero && oldHandle != new IntPtr(-1)) Native.SelectObject(memory, oldHandle);
                if (bitmapHandle != IntPtr.Zero) Native.DeleteObject(bitmapHandle);
                if (memory != IntPtr.Zero) Native.DeleteDC(memory);
                if (screen != IntPtr.Zero) Native.ReleaseDC(IntPtr.Zero, screen);
            }
        }

        protected override void WndProc(ref Message message)
        {
            // Answers hit-test and mouse-activate messages with fixed results instead of the
            // default handling, in line with the Transparent and NoActivate styles set at
            // creation.
            if (message.Msg == Native.NcHitTest) message.Result = new IntPtr(-1);
            else if (message.Msg == Native.MouseActivate) message.Result = new IntPtr(3);
            else base.WndProc(ref message);
        }

        public void Dispose()
        {
            // Only the native window needs destroying, because Display frees all of its GDI
            // handles on every call.
            DestroyHandle();
        }
    }
}
