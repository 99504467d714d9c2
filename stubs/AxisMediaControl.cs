// Stand-in for AXIS' media control (the AxisMediaControl ActiveX control and its interop wrapper).
// It fetches still images from the camera's MediaURL about once a second, shows them and records them
// (one JPEG after another) to a file; no video decoding, no sound.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Torrimex.Navsuite.Common;

namespace AxAXISMEDIACONTROLLib
{
    public delegate void _IAxisMediaControlEvents_OnClickEventHandler(object sender, _IAxisMediaControlEvents_OnClickEvent e);

    public delegate void _IAxisMediaControlEvents_OnMouseDownEventHandler(object sender, _IAxisMediaControlEvents_OnMouseDownEvent e);

    /// <summary>
    /// These event args carry no data in this stub, unlike the AxImp-generated wrapper classes,
    /// which expose the event's parameters as public fields.
    /// </summary>
    public class _IAxisMediaControlEvents_OnClickEvent
    {
    }

    public class _IAxisMediaControlEvents_OnMouseDownEvent
    {
    }

    public class AxAxisMediaControl : AxHost
    {
        private delegate void ControlWndProc(Control control, ref Message m);

        // Mono's AxHost has no ActiveX site: these run Control's own code, skipping AxHost's.
        private static readonly Action<Control> ControlCreateHandle = ControlMethod<Action<Control>>("CreateHandle");
        private static readonly Action<Control, bool> ControlSetVisibleCore = ControlMethod<Action<Control, bool>>("SetVisibleCore");
        private static readonly Action<Control, EventArgs> ControlOnHandleCreated = ControlMethod<Action<Control, EventArgs>>("OnHandleCreated");
        private static readonly Action<Control, EventArgs> ControlOnLostFocus = ControlMethod<Action<Control, EventArgs>>("OnLostFocus");
        private static readonly ControlWndProc ControlWndProcCall = ControlMethod<ControlWndProc>("WndProc");

        private readonly Timer _timer = new Timer { Interval = 1000 };
        private readonly WebClient _client = new WebClient();
        private Image _image;
        private bool _received;
        private bool _fullScreen;
        private Rectangle _bounds;
        private FileStream _recording;

        public AxAxisMediaControl() : base("745395c8-d0e1-4227-8586-624ca9a10a8d")
        {
            this._timer.Tick += delegate { this.Fetch(); };
            this._client.DownloadDataCompleted += this.OnFetched;
            ((Control)this).MouseDown += delegate
            {
                if (this.OnMouseDown != null)
                {
                    this.OnMouseDown(this, new _IAxisMediaControlEvents_OnMouseDownEvent());
                }
            };
            ((Control)this).Click += delegate
            {
                if (this.OnClick != null)
                {
                    this.OnClick(this, new _IAxisMediaControlEvents_OnClickEvent());
                }
            };
        }

        public new event _IAxisMediaControlEvents_OnClickEventHandler OnClick;
        public new event _IAxisMediaControlEvents_OnMouseDownEventHandler OnMouseDown;
        public event EventHandler OnNewImage;
        public event EventHandler OnConnectionFailed;
        public event EventHandler OnConnectionBroken;

        public string MediaURL { get; set; }
        public string MediaUsername { get; set; }
        public string MediaPassword { get; set; }
        /// <summary>
        /// In this stub Mute is only stored and changes nothing, since no sound is played; on the
        /// AXIS control it turns the audio off.
        /// </summary>
        public bool Mute { get; set; }

        /// <summary>While true the control fills its parent.</summary>
        public bool FullScreen
        {
            get { return this._fullScreen; }
            set
            {
                if (value == this._fullScreen)
                {
                    return;
                }
                this._fullScreen = value;
                if (value)
                {
                    this._bounds = this.Bounds;
                    this.Bounds = this.Parent.ClientRectangle;
                    this.BringToFront();
                }
                else
                {
                    this.Bounds = this._bounds;
                }
            }
        }

        public void Play()
        {
            this._received = false;
            this._timer.Start();
            this.Fetch();
        }

        public void Stop()
        {
            this._timer.Stop();
            this._client.CancelAsync();
        }

        /// <summary>Writes the images received to fileName until recording stops.</summary>
        public void StartRecordMedia(string fileName, int flags, string encoders)
        {
            // The flags and encoders arguments are ignored in this stub, and the file receives
            // each fetched JPEG back to back, whereas the AXIS control records a video file and
            // uses these arguments to choose how it records.
            string path = DriveInfoHelper.LocalPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            this._recording = File.Create(path);
        }

        public void StopRecordMedia()
        {
            if (this._recording != null)
            {
                this._recording.Dispose();
                this._recording = null;
            }
        }

        public void StopRecord()
        {
            this.StopRecordMedia();
        }

        private void Fetch()
        {
            if (!this._client.IsBusy)
            {
                this._client.Credentials = new NetworkCredential(this.MediaUsername, this.MediaPassword);
                this._client.DownloadDataAsync(new Uri(this.MediaURL));
            }
        }

        private void OnFetched(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled || this.IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                EventHandler failed = this._received ? this.OnConnectionBroken : this.OnConnectionFailed;
                if (failed != null)
                {
                    failed(this, EventArgs.Empty);
                }
                return;
            }
            this._received = true;
            if (this._image != null)
            {
                this._image.Dispose();
            }
            this._image = Image.FromStream(new MemoryStream(e.Result));
            if (this._recording != null)
            {
                this._recording.Write(e.Result, 0, e.Result.Length);
            }
            this.Invalidate();
            if (this.OnNewImage != null)
            {
                this.OnNewImage(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.Black);
            if (this._image != null)
            {
                e.Graphics.DrawImage(this._image, this.ClientRectangle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._timer.Dispose();
                this._client.CancelAsync();
                this.StopRecordMedia();
            }
            base.Dispose(disposing);
        }

        protected override void CreateHandle()
        {
            ControlCreateHandle(this);
        }

        protected override void SetVisibleCore(bool value)
        {
            ControlSetVisibleCore(this, value);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            ControlOnHandleCreated(this, e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            ControlOnLostFocus(this, e);
        }

        protected override void WndProc(ref Message m)
        {
            ControlWndProcCall(this, ref m);
        }

        /// <summary>A delegate that calls Control's own method of that name, not an override.</summary>
        private static T ControlMethod<T>(string name) where T : class
        {
            Type[] types = Array.ConvertAll(typeof(T).GetMethod("Invoke").GetParameters(), p => p.ParameterType);
            MethodInfo method = typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, types.Skip(1).ToArray(), null);
            DynamicMethod call = new DynamicMethod(name, null, types, typeof(Control), true);
            ILGenerator il = call.GetILGenerator();
            for (short i = 0; i < types.Length; i++)
            {
                il.Emit(OpCodes.Ldarg, i);
            }
            il.Emit(OpCodes.Call, method);
            il.Emit(OpCodes.Ret);
            return call.CreateDelegate(typeof(T)) as T;
        }
    }
}
