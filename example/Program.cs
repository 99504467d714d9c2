/*
 * Starts the AXIS Camera application and asks whether it can run. Any reason other than
 * NotUnavailable is shown in a message box and ends the program. Otherwise the pane the
 * application delivers fills a 640 by 520 window, which runs as the message loop until it is
 * closed.
 */
using System;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.AXISCamera;
using Torrimex.Navsuite.Applications.Common;

namespace Torrimex.Navsuite.Example
{
    /// <summary>The host's part: loads the AXIS Camera application and shows its pane in a window.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            AXISCameraApplication application = new AXISCameraApplication();
            application.Initialise();
            ChangePaneContentsEventArgs paneArgs = new ChangePaneContentsEventArgs();
            AppUnavailableReason reason = application.GetAppUnavailableReason(paneArgs);
            if (reason != AppUnavailableReason.NotUnavailable)
            {
                MessageBox.Show(reason.ToString(), "AXIS Camera");
                return;
            }
            Form window = new Form { Text = "AXIS Camera", ClientSize = new System.Drawing.Size(640, 520) };
            // The same paneArgs instance that was passed to the availability check is reused here.
            Control pane = application.DeliverPane(paneArgs);
            pane.Dock = DockStyle.Fill;
            window.Controls.Add(pane);
            Application.Run(window);
        }
    }
}
