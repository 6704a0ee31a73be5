/*
 * Gathers the Win32 constants, structures and user32/gdi32 imports that the two windows use to set
 * extended window styles, recognize window messages and push a premultiplied bitmap onto a layered
 * window. LayeredNote draws into a DIB section selected into a memory DC and hands that DC to
 * UpdateLayeredWindow. Toolbar uses only the style flags, SetWindowPos and the mouse-activation
 * message.
 */
using System;
using System.Runtime.InteropServices;

namespace RalraVo.MiraNotes
{
    static class Native
    {
        /// <summary>
        /// Extended window style bits, which both windows combine with bitwise OR into
        /// CreateParams.ExStyle.
        /// </summary>
        internal const int ToolWindow = 0x00000080;
        internal const int TopMost = 0x00000008;
        internal const int NoActivate = unchecked((int)0x08000000);
        internal const int Layered = 0x00080000;
        internal const int Transparent = 0x00000020;
        /// <summary>
        /// Window message identifiers that the WndProc overrides compare against Message.Msg.
        /// </summary>
        internal const int MouseActivate = 0x0021;
        internal const int NcHitTest = 0x0084;
        internal const int DisplayChange = 0x007E;
        /// <summary>
        /// Insert-after handle that both windows pass to SetWindowPos when they move.
        /// </summary>
        internal static readonly IntPtr Top = new IntPtr(-1);

        /// <summary>
        /// Sequential layout keeps the fields in declared order, so these structs can be passed by
        /// reference to the native calls as they stand.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Point32
        {
            internal int X;
            internal int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Size32
        {
            internal int Width;
            internal int Height;
        }

        /// <summary>
        /// Pack = 1 keeps these four bytes contiguous with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Blend
        {
            internal byte Operation;
            internal byte Flags;
            internal byte ConstantAlpha;
            internal byte AlphaFormat;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct BitmapInfo
        {
            internal uint HeaderSize;
            internal int Width;
            internal int Height;
            internal ushort Planes;
            internal ushort Depth;
            internal uint Compression;
            internal uint ImageSize;
            internal int XPixelsPerMeter;
            internal int YPixelsPerMeter;
            internal uint ColorsUsed;
            internal uint ColorsImportant;
            internal uint Colors;
        }

        [DllImport("user32.dll", ExactSpelling = true)] internal static extern IntPtr GetDC(IntPtr window);
        [DllImport("user32.dll", ExactSpelling = true)] internal static extern int ReleaseDC(IntPtr window, IntPtr dc);
        [DllImport("user32.dll", ExactSpelling = true)] internal static extern bool ShowWindow(IntPtr window, int command);
        /// <summary>
        /// SetLastError lets a caller read the failure code through Marshal.GetLastWin32Error, as
        /// Display does after UpdateLayeredWindow.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)] internal static extern bool SetWindowPos(IntPtr window, IntPtr after, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)] internal static extern bool UpdateLayeredWindow(IntPtr window, IntPtr screen, ref Point32 origin, ref Size32 size, IntPtr source, ref Point32 sourceOrigin, uint colorKey, ref Blend blend, uint flags);
        [DllImport("gdi32.dll", ExactSpelling = true)] internal static extern IntPtr CreateCompatibleDC(IntPtr dc);
        [DllImport("gdi32.dll", ExactSpelling = true)] internal static extern bool DeleteDC(IntPtr dc);
        [DllImport("gdi32.dll", ExactSpelling = true)] internal static extern bool DeleteObject(IntPtr obj);
        [DllImport("gdi32.dll", ExactSpelling = true)] internal static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);
        /// <summary>
        /// Returns the bitmap handle and, through bits, a pointer to its pixel memory, which
        /// Display wraps in a GDI+ Bitmap.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true)] internal static extern IntPtr CreateDIBSection(IntPtr dc, ref BitmapInfo info, uint usage, out IntPtr bits, IntPtr section, uint offset);
    }
}
