using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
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
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Navsuite.Applications.AXISCamera.Tests
{
    /// <summary>The host's part for a test: the application's pane in a shown window.</summary>
    public sealed class Host : IDisposable
    {
        public readonly Form Window = new Form { ClientSize = new Size(640, 520) };
        public readonly AXISCameraPaneForm Pane;

        public Host()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            this.Pane = (AXISCameraPaneForm)new AXISCameraApplication().DeliverPane(new ChangePaneContentsEventArgs());
            this.Pane.Dock = DockStyle.Fill;
            this.Window.Controls.Add(this.Pane);
            this.Window.Show();
        }

        public AxAXISMEDIACONTROLLib.AxAxisMediaControl MediaControl
        {
            get { return All(this.Pane).OfType<AxAXISMEDIACONTROLLib.AxAxisMediaControl>().Single(); }
        }

        /// <summary>The text of every control shown over the pane, messages included.</summary>
        public string Shown
        {
            get { return string.Join("\n", All(this.Pane).Where(c => c.Visible).Select(c => c.Text)); }
        }

        public void Press(string panel, string key)
        {
            this.Pane.ApplicationMenu.GetButton(panel, key).PerformClick();
            Application.DoEvents();
        }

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
            DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done(), "timed out");
        }

        public static void SetSetting(string name, string value)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings[name] = value;
        }

        public void Dispose()
        {
            this.Window.Dispose();
        }
    }

    /// <summary>An AXIS camera on 127.0.0.1:18080: answers every request, images with a JPEG.</summary>
    public sealed class Camera : IDisposable
    {
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _image;

        public Camera()
        {
            using (Bitmap bitmap = new Bitmap(8, 6))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                this._image = stream.ToArray();
            }
            this._listener.Prefixes.Add("http://127.0.0.1:18080/");
            this._listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = this._listener.GetContext();
                    this.Requests.Enqueue(context.Request.RawUrl);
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
