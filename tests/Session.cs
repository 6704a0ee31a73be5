using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RalraVo.MiraNotes.Tests
{
    /// <summary>
    /// A MiraNotesOverlay on Preferences of a new temporary folder, with its toolbar, tray menu and
    /// note window reached as a user reaches them. Under Mono, disposing LayeredNote throws from
    /// Mono's own code, so the overlay is left undisposed.
    /// </summary>
    sealed class Session
    {
        internal readonly string Folder;
        internal readonly MiraNotesOverlay Overlay;

        internal Session(string note = null, string layout = null)
        {
            Folder = NewFolder(note, layout);
            Overlay = new MiraNotesOverlay(new Preferences(Folder));
        }

        /// <summary>
        /// A new temporary folder holding notes.txt and overlay.txt where they are given.
        /// </summary>
        internal static string NewFolder(string note, string layout)
        {
            string folder = Path.Combine(Path.GetTempPath(), "miranotes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (note != null) File.WriteAllText(Path.Combine(folder, "notes.txt"), note);
            if (layout != null) File.WriteAllText(Path.Combine(folder, "overlay.txt"), layout);
            return folder;
        }

        internal Toolbar Bar { get { return Field<Toolbar>("bar"); } }
        internal LayeredNote Note { get { return Field<LayeredNote>("note"); } }
        internal int Page { get { return Field<int>("page"); } }
        internal bool NoteShown { get { return (bool)typeof(LayeredNote).GetField("displayed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Note); } }
        internal string Layout { get { return File.ReadAllText(Path.Combine(Folder, "overlay.txt")); } }

        internal T Field<T>(string name)
        {
            return (T)typeof(MiraNotesOverlay).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Overlay);
        }

        /// <summary>
        /// The tray menu item at the given path of titles, after the menu's Opening has built the
        /// Appearance submenu.
        /// </summary>
        internal ToolStripMenuItem Tray(params string[] titles)
        {
            var menu = Field<ContextMenuStrip>("trayMenu");
            typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
            ToolStripItemCollection items = menu.Items;
            ToolStripMenuItem item = null;
            foreach (string title in titles)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == title);
                items = item.DropDownItems;
            }
            return item;
        }

        internal static void Raise(object target, string method, EventArgs args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(target, new object[] { args });
        }

        /// <summary>
        /// Runs the action on the NoteEditor once it is shown, from inside its modal loop.
        /// </summary>
        internal static void WhenEditorOpens(Action<NoteEditor> action)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                NoteEditor editor = Application.OpenForms.OfType<NoteEditor>().FirstOrDefault(form => form.Visible);
                if (editor == null) return;
                timer.Dispose();
                action(editor);
            };
            timer.Start();
        }

        internal static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child is T && match((T)child) ? (T)child : Find(child, match);
                if (found != null) return found;
            }
            return null;
        }
    }
}
