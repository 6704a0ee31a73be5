/*
 * Allows only one running copy, detected through a named mutex. Otherwise it loads preferences
 * from the per-user local application data folder and runs the overlay form as the main window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RalraVo.MiraNotes
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool created;
            // The using block holds the mutex for the whole run, so a second launch sees created
            // as false and only shows a notice.
            using (var mutex = new Mutex(true, @"Local\RalraVo.MiraNotes", out created))
            {
                if (!created)
                {
                    MessageBox.Show("MiraNotes is already open. Look for its icon in the notification area beside the clock.",
                        "MiraNotes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Only Win32Exception and InvalidOperationException, the kinds Display throws, are
                // shown in a message box; other exceptions propagate.
                try
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalraVo", "MiraNotes");
                    using (var overlay = new MiraNotesOverlay(new Preferences(folder)))
                        Application.Run(overlay);
                }
                catch (Exception error) when (error is Win32Exception || error is InvalidOperationException)
                {
                    MessageBox.Show(error.Message, "MiraNotes could not open",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
