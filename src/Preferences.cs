/*
 * Loads and saves the note text and layout values in a per-user folder. The constructor reads
 * notes.txt and overlay.txt and keeps the defaults for any part that is missing, too large,
 * unparsable or unreadable. SaveNote and SaveLayout write through a staging file that then takes
 * the destination's place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RalraVo.MiraNotes
{
    sealed class Preferences
    {
        readonly string folder;
        /// <summary>
        /// Stays null until a position is loaded or set; SaveLayout writes x and y only when it has
        /// a value.
        /// </summary>
        internal Point? Anchor;
        internal string Note = OverlayCore.Sample;
        internal int Tint = 18;
        internal int FontSize = 19;

        internal Preferences(string folder)
        {
            this.folder = folder;
            try
            {
                string notePath = Path.Combine(folder, "notes.txt");
                // The byte cap of NoteLimit * 4 + 4, which is 80,004, bounds the read before the
                // character count is checked.
                if (File.Exists(notePath) && new FileInfo(notePath).Length <= OverlayCore.NoteLimit * 4 + 4)
                {
                    string value = File.ReadAllText(notePath, Encoding.UTF8);
                    if (value.Length <= OverlayCore.NoteLimit) Note = value;
                }

                string preferencesPath = Path.Combine(folder, "overlay.txt");
                if (!File.Exists(preferencesPath) || new FileInfo(preferencesPath).Length > 256) return;
                string[] preferences = File.ReadAllLines(preferencesPath, Encoding.UTF8);
                // The lines are tint and font size, then an optional x and y; tint is clamped to
                // 0..60 and font size to 14..25.
                if (preferences.Length >= 2)
                {
                    int tint;
                    if (int.TryParse(preferences[0], out tint)) Tint = OverlayCore.Clamp(tint, 0, 60);
                    int fontSize;
                    if (int.TryParse(preferences[1], out fontSize)) FontSize = OverlayCore.Clamp(fontSize, 14, 25);
                }
                int x, y;
                // The position is taken only when there are exactly four lines and both values lie
                // within plus or minus 100,000.
                if (preferences.Length == 4 && int.TryParse(preferences[2], out x) && int.TryParse(preferences[3], out y) && x >= -100_000 && x <= 100_000 && y >= -100_000 && y <= 100_000)
                    Anchor = new Point(x, y);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        internal bool SaveNote(string text)
        {
            // Over-long text is refused, and Note is left unchanged.
            if (text.Length > OverlayCore.NoteLimit) return false;
            Note = text;
            return Write("notes.txt", text);
        }

        internal void SaveLayout()
        {
            var values = new List<int> { Tint, FontSize };
            if (Anchor.HasValue) values.AddRange(new[] { Anchor.Value.X, Anchor.Value.Y });
            // Invariant culture and newline separators match what the constructor parses back.
            Write("overlay.txt", string.Join("\n", values.Select(i => i.ToString(CultureInfo.InvariantCulture))));
        }

        bool Write(string name, string text)
        {
            try
            {
                Directory.CreateDirectory(folder);
                string destination = Path.Combine(folder, name), staging = destination + ".tmp";
                // Writing a .tmp file first and then replacing or moving it means the destination
                // is never left half written; I/O and access errors return false.
                File.WriteAllText(staging, text, new UTF8Encoding(false));
                if (File.Exists(destination)) File.Replace(staging, destination, null);
                else File.Move(staging, destination);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }
    }
}
