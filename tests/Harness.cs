/*
 * Test helpers for driving the camera pane. Host loads the camera manager's starting cameras into
 * it, resets static app settings, and shows the pane in a form. It then presses soft keys, types
 * into text boxes, walks control trees and pumps the message loop until a condition holds. Camera
 * is a local HTTP server on its own background thread that records each request's raw URL,
 * answering image.cgi with a small JPEG and anything else with an empty body. Test parallelization
 * is turned off for the assembly because Host changes process-wide singletons and settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.AXISCamera;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.DeviceManagement.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Navsuite.Applications.AXISCamera.Tests
{
    /// <summary>The host's part for a test: the application's pane in a shown window.</summary>
    public sealed class Host : IDisposable
    {
        public readonly Form Window = new Form { ClientSize = new Size(640, 520) };
        public readonly AXISCameraPaneForm Pane;
        /// <summary>
        /// Read once, when Host is first used and before any test has changed the manager, then
        /// handed to SetCameras by every constructor.
        /// </summary>
        private static readonly AxisCamera[] Cameras = AxisCameraManager.Instance.AxisCameras;

        /// <summary>Opens the pane on the configured cameras, with enough disk space.</summary>
        public Host(int safetyTimeout = 5000)
        {
            // Installed before the pane is built, so work the pane posts to the current context
            // runs on this thread whenever Press or PumpUntil pumps messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SetCameras(Cameras);
            // The setting is static and outlives a test;
            // LowDiskSpaceRefusesRecordingAndStopsOneInProgress raises it to long.MaxValue, so
            // each new Host puts it back to 0.
            AppSettingsHelper.LowDiskSpace = 0;
            // Tests pass 60000 to keep the timeout out of a short wait, or 100 for a quick one.
            AppSettingsHelper.AxisCameraSafetyTimeout = safetyTimeout;
            this.Pane = (AXISCameraPaneForm)new AXISCameraApplication().DeliverPane(new ChangePaneContentsEventArgs());
            this.Pane.Dock = DockStyle.Fill;
            this.Window.Controls.Add(this.Pane);
            this.Window.Show();
        }

        public AxAXISMEDIACONTROLLib.AxAxisMediaControl MediaControl
        {
            // Single throws unless the pane holds exactly one media control anywhere in its tree.
            get { return All(this.Pane).OfType<AxAXISMEDIACONTROLLib.AxAxisMediaControl>().Single(); }
        }

        /// <summary>The text of every control shown over the pane, messages included.</summary>
        public string Shown
        {
            // The window is shown, so Control.Visible is true only when a control and all its
            // parents are visible; hidden message labels drop out. Text is joined in depth-first
            // order.
            get { return string.Join("\n", All(this.Pane).Where(c => c.Visible).Select(c => c.Text)); }
        }

        public NavTextBoxGrid2Dialog Dialog
        {
            get { return this.Pane.SelectCameraDialog; }
        }

        public ListView Grid
        {
            get { return All(this.Dialog).OfType<ListView>().Single(); }
        }

        public static void Press(SoftKeyMenu menu, string panel, string key)
        {
            menu.GetButton(panel, key).PerformClick();
            // Handles the messages the click queued before the caller checks the result.
            Application.DoEvents();
        }

        public void Press(string panel, string key)
        {
            Press(this.Pane.ApplicationMenu, panel, key);
        }

        /// <summary>Types the text into the text box and confirms it with Enter, as a user does.</summary>
        public static void Enter(Control form, string text)
        {
            TextBox textBox = All(form).OfType<TextBox>().Single();
            textBox.Text = text;
            // Setting Text raises no key events, so the protected OnKeyDown is called through
            // reflection to act as the Enter key.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(textBox, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        /// <summary>Presses Record, gives the name and presses OK.</summary>
        public void Record(string name)
        {
            this.Press("MainPanel", "btnRecord");
            // Single throws if the click opened no name dialog, as when low disk space refuses
            // recording.
            NavTextboxEditDialog edit = Application.OpenForms.OfType<NavTextboxEditDialog>().Single();
            All(edit).OfType<TextBox>().Single().Text = name;
            Press(edit.DialogMenu, "MainPanel", "btnOK");
        }

        public static void SetCameras(params AxisCamera[] cameras)
        {
            // Removes by name and then adds the given cameras in order; with no arguments the
            // manager is left empty.
            foreach (AxisCamera camera in AxisCameraManager.Instance.AxisCameras)
            {
                AxisCameraManager.Instance.Remove(camera.CameraName);
            }
            foreach (AxisCamera camera in cameras)
            {
                AxisCameraManager.Instance.Add(camera);
            }
        }

        /// <summary>
        /// Pre-order, depth-first recursion; the parent itself is never yielded.
        /// </summary>
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }

        public static void PumpUntil(Func<bool> done, int milliseconds = 8000)
        {
            // With the 8000 ms default and 20 ms sleeps, the loop runs roughly 400 times at most.
            DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // done is checked once more, so a condition met right at the deadline still passes.
            Assert.True(done(), "timed out");
        }

        public void Dispose()
        {
            // Deactivates the pane before its window and controls are disposed.
            this.Pane.DeactivatePane();
            this.Window.Dispose();
        }
    }

    /// <summary>An AXIS camera on 127.0.0.1:18080: answers every request, images with a JPEG.</summary>
    public sealed class Camera : IDisposable
    {
        /// <summary>
        /// A concurrent queue, because the Serve thread adds to it while tests read it.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _image;

        public Camera()
        {
            // An 8 by 6 bitmap is encoded as JPEG once and reused for every image reply.
            using (Bitmap bitmap = new Bitmap(8, 6))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                this._image = stream.ToArray();
            }
            this._listener.Prefixes.Add("http://127.0.0.1:18080/");
            this._listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives; Dispose closes the listener, which makes
                    // this call throw and ends the loop through the catch.
                    HttpListenerContext context = this._listener.GetContext();
                    this.Requests.Enqueue(context.Request.RawUrl);
                    // Any URL containing image.cgi gets the JPEG; every other request gets an
                    // empty body with the default 200 status.
                    byte[] body = context.Request.RawUrl.Contains("image.cgi") ? this._image : new byte[0];
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        public void Dispose()
        {
            this._listener.Close();
        }
    }
}
