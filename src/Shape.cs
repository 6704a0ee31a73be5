/*
 * Builds a closed rounded-rectangle path from four quarter arcs, going clockwise from the top-left
 * corner; the caller owns the returned path and disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalraVo.MiraNotes
{
    static class Shape
    {
        internal static GraphicsPath Rounded(RectangleF rectangle, float radius)
        {
            var path = new GraphicsPath();
            // The diameter is capped at the shorter side, so a 100 by 20 rectangle with radius 13
            // uses 20, not 26.
            float diameter = Math.Min(radius * 2f, Math.Min(rectangle.Width, rectangle.Height));
            path.AddArc(rectangle.Left, rectangle.Top, diameter, diameter, 180f, 90f);
            path.AddArc(rectangle.Right - diameter, rectangle.Top, diameter, diameter, 270f, 90f);
            path.AddArc(rectangle.Right - diameter, rectangle.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(rectangle.Left, rectangle.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }
}
