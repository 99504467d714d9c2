/*
 * Shows live video from a network camera listed by AxisCameraManager, playing the stream through
 * an AXIS media ActiveX control and optionally recording it to a Video share on the media server.
 * Before playing, a hidden browser control opens the camera's root password page, and only when
 * that page finishes loading is the configured password filled in if asked and the stream
 * connected, so ConnectCamera is reached only through SetCameraPassword. A timer and the control's
 * frame and connection events share the _receiving flag to swap between the video and a status
 * label. A select-camera dialog lists cameras by stored name and lets the selected one be renamed,
 * and mediator handlers react to cameras being added or removed and to the media server leaving
 * the available nodes.
 */
namespace Torrimex.Navsuite.Applications.AXISCamera
{
    using System;
    using System.Drawing;
    using System.Data;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Toolkit.LanguageTranslation;
    using Torrimex.Navsuite.Applications.Entertainment;
    using Torrimex.Navsuite.Common;
    using Torrimex.Navsuite.Common.Interfaces;
    using Torrimex.Navsuite.DataCaching;
    using Torrimex.Navsuite.DeviceManagement;
    using Torrimex.Navsuite.DeviceManagement.Common;
    using Torrimex.Navsuite.Common.UI;
    using Torrimex.Navsuite.Common.UI.BrowserWrapper;
    using Torrimex.Navsuite.Data;
    using Torrimex.Navsuite.Data.GlobalData;
    using Torrimex.Navsuite.EventMediator;
    using Torrimex.Navsuite.EventMediatorInterface;
    using Torrimex.Navsuite.EventMediatorPublishableEvents;
    using Torrimex.Navsuite.UI;
    using ButtonState = Torrimex.Navsuite.Common.UI.ButtonState;

    public sealed class AXISCameraPaneForm : Applications.Common.PaneBaseControl
    {
        Point _paneLocationPreserve = Point.Empty;
        Size _paneSizePreserve = Size.Empty;
        Point _pnlPaneLocationPreserve = Point.Empty;
        Size _pnlPaneSizePreserve = Size.Empty;
        readonly Point FULLSCREEN_LOCATION = new Point(0, 0);
        private AxAXISMEDIACONTROLLib.AxAxisMediaControl axMediaControl;
        private System.Windows.Forms.Label lblNoConnection;
        private System.Windows.Forms.Timer tmrRefresh;
        private IContainer components;
        /// <summary>
        /// True while a media recording is running; cleared by every stop path: DoRecord, the
        /// low-disk check in the timer, DisconnectCamera, losing the media server node, and a
        /// failed start.
        /// </summary>
        bool _recording = false;
        /// <summary>
        /// Name typed in the recording dialog; the file is written to
        /// \\MediaServer\Video\&lt;title&gt;.asf and the same title is used when the file is added
        /// to the library.
        /// </summary>
        string _recordVideoTitle = string.Empty;
        public EditLibraryController _editLibrary;
        private NavTextboxEditDialog editForm;
        /// <summary>
        /// Set by each new frame and consumed by tmrRefresh_Tick, so a whole timer interval without
        /// frames brings up the status label.
        /// </summary>
        bool _receiving = true;
        NavTextBoxGrid2Dialog _selectCameraDialog;
        private NetworkVideo _videoDataSet;
        private cEXWB browserControl;
        /// <summary>
        /// Stream URL of the current camera; empty means no camera, which ConnectCamera reports as
        /// the pane being unavailable.
        /// </summary>
        string axisCamera = String.Empty;
        /// <summary>
        /// Host part of axisCamera from GetIPAddress; when empty, SetCameraPassword and
        /// SendPanTiltZoom do nothing.
        /// </summary>
        String axisIPAddress = String.Empty;
        /// <summary>
        /// Read from the application settings when the pane is created, and used for the stream
        /// login, the camera's password page, browser authentication and pan/tilt/zoom requests.
        /// </summary>
        string axisPassword = System.Configuration.ConfigurationManager.AppSettings["AxisCameraPassword"];


        /// <summary>
        /// Wires the library controller, takes the cached NetworkVideo data set, hooks the
        /// control's mouse events, picks the initial camera, and subscribes to the mediator so the
        /// [EventHandler] methods below receive events.
        /// </summary>
        public AXISCameraPaneForm()
        {
            this.InitializeComponent();
            _editLibrary = new EditLibraryController(this);
            _editLibrary.MediaLocationChanged += new MediaLocationChangedDelegate(_editLibrary_MediaLocationChanged);
            _videoDataSet = DataCache.Instance.GetDataSet(typeof(NetworkVideo), true) as NetworkVideo;

            axMediaControl.OnClick += new AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnClickEventHandler(this.axMediaControl_OnClick);
            axMediaControl.OnMouseDown += new AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnMouseDownEventHandler(axMediaControl_OnMouseDown);

			// initialise the axis camera
			if (AxisCameraManager.Instance.AxisCameras != null)
			{
				// The break after the first element means only the first camera is taken; an empty
				// array leaves axisCamera empty.
				foreach (AxisCamera camera in AxisCameraManager.Instance.AxisCameras)
				{
					this.axisCamera = camera.CameraURL;
					this.axisIPAddress = this.GetIPAddress(axisCamera);
					break;
				}
			}

            EventMediatorFacade.Subscribe(this, true);
        }



		/// <summary>
		/// The dialog is built on first read with a name and serial-number grid;
		/// DoGoToSelectCamera, DoSelectCamera and the dialog handlers use the _selectCameraDialog
		/// field directly, so this property must be read before any of them runs.
		/// </summary>
		public NavTextBoxGrid2Dialog SelectCameraDialog
		{
			get
			{
                if (_selectCameraDialog == null)
                {
                    _selectCameraDialog = new NavTextBoxGrid2Dialog("SelectCamera");
                    _selectCameraDialog.GridInitialise(2, 45);
                    _selectCameraDialog.GridAddHeaderRow(string.Empty, new string[] { LT.Get("Name"), LT.Get("Serial Number") });

                    _selectCameraDialog.GridRowSelected += new GridRowClickedEventHandler(_selectCameraDialog_GridRowSelected);
                    _selectCameraDialog.TextboxContentChanged += new NavTextboxContentChangedEventHandler(_selectCameraDialog_TextBoxChanged);
                }
                return _selectCameraDialog;
			}
		}

        public override bool CacheThisPane
        {
            get { return false; }
        }

        void _editLibrary_MediaLocationChanged(object sender, MediaLocationChangedEventArgs e)
        {
            if (e.NewLocation == string.Empty)
            {

            }
        }

        private string GetIPAddress(String url)
        {
            String[] words = url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if ((words != null) && (words.Length > 1))
            {
                return words[1];
            }
            return string.Empty;
        }

        private void axMediaControl_OnMouseDown(object sender, AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnMouseDownEvent e)
        {
            // Sets the base class's ControlClicked flag when the mouse goes down inside the video
            // control.
            this.ControlClicked = true;
        }

        private void axMediaControl_OnClick(object sender, AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnClickEvent e)
        {
            // A click while full screen first leaves full screen, then AxisCameraControlClicked is
            // raised with the media control as sender.
            if (axMediaControl.FullScreen)
            {
                axMediaControl.FullScreen = false;
            }

            if (AxisCameraControlClicked != null)
			    AxisCameraControlClicked(this.axMediaControl, EventArgs.Empty);
        }

		void axMediaControl_OnConnectionBroken(object sender, EventArgs e)
		{
			this.ShowNoConnection();
		}

		void axMediaControl_OnConnectionFailed(object sender, EventArgs e)
		{
			this.ShowNoConnection();
		}

        /// <summary>
        /// Each decoded frame hides the status label and marks the stream as alive for the next
        /// timer tick.
        /// </summary>
        private void axMediaControl_OnNewImage(object sender, EventArgs e)
        {
			this.HideNoConnection();

            _receiving = true;
        }

        public event EventHandler AxisCameraControlClicked;

        /// <summary>
        /// A running recording is stopped and its file added to the library before the control is
        /// stopped and released; the control is then set to null, which SetMute checks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                editForm = null;

                if (components != null)
                {
                    components.Dispose();
                }

                if (axMediaControl != null)
                {
                    if (_recording)
                    {
                        this.axMediaControl.StopRecord();
                        _editLibrary.AddNewVideoToLibrary(_recordVideoTitle, @"\\" + _editLibrary.MediaServer + @"\Video\" + _recordVideoTitle + ".asf");
                    }

                    this.axMediaControl.Stop();
                    this.axMediaControl.Dispose();
                    this.axMediaControl = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the grid from the manager's current cameras: each row's code is the camera URL,
        /// and its first cell is the stored name when the serial number is found in NetworkCamera,
        /// else the camera model.
        /// </summary>
        public void DoGoToSelectCamera()
        {
            _selectCameraDialog.GridDeleteAllRows();
            _selectCameraDialog.GridText = string.Empty;
            _selectCameraDialog.TextBoxEnabled = false;

			foreach (AxisCamera camera in AxisCameraManager.Instance.AxisCameras)
			{
                NetworkVideo.NetworkCameraRow row = _videoDataSet.NetworkCamera.FindByCameraSerialNumber(camera.SerialNumber);

                string[] data = new string[2];

                if ( row != null ) 
                    data[0] = row.CameraName;
                else 
                    data[0] = camera.CameraModel;
 
                data[1] = camera.SerialNumber;
                _selectCameraDialog.GridAddRow(camera.CameraURL, data);
			}

            _selectCameraDialog.GridScrollToTop();
            // Select stays disabled and the name textbox off until a row is picked in
            // _selectCameraDialog_GridRowSelected.
            _selectCameraDialog.DialogMenu.GetButton("MainPanel", "btnSelect").State = ButtonState.Disabled;

            this.OpenDialog(_selectCameraDialog.Key);
        }

        /// <summary>
        /// The first selected code is a camera URL from DoGoToSelectCamera; the old stream is
        /// stopped, the new URL and host stored, and SetCameraPassword starts the browser step that
        /// ends by connecting. With no selection the dialog just closes.
        /// </summary>
        public void DoSelectCamera()
        {
            string[] codes = _selectCameraDialog.GridSelectedRowCodes();
            if (codes != null && codes.Length > 0)
            {
                this.DisconnectCamera();
                this.axisCamera = codes[0];
                this.axisIPAddress = this.GetIPAddress(this.axisCamera);
                this.SetCameraPassword();
            }

            this.CloseDialog();
        }

        public void DoReturnFromSelectCamera()
        {
            this.CloseDialog();
        }

        /// <summary>
        /// Handles a typed name: if any NetworkCamera row already has exactly that name the user is
        /// told and nothing changes; otherwise the name for the selected row's serial number is
        /// written through the data cache and shown in the grid.
        /// </summary>
        void _selectCameraDialog_TextBoxChanged(object sender, NavTextboxContentChangedArgs e)
        {
            bool camExists = false;
            // The filter runs under a lock on the shared table object, so it does not overlap
            // other code locking the same table.
            lock (_videoDataSet.NetworkCamera)
            {
                // Single quotes are doubled so the name matches literally in the filter
                // expression, e.g. Deck's cam becomes 'Deck''s cam'; null content is treated as
                // empty.
                DataRow[] rows = _videoDataSet.NetworkCamera.Select("CameraName='" + (e.NewContent ?? string.Empty).Replace("'", "''") + "'");
                if (rows != null && rows.Length > 0)
                {
                    camExists = true;
                }
            }

            if (camExists)
            {
                ShowMessageReturn(LT.Get("_sourceExistsMsg") + " " + e.NewContent + ".", LT.Get("Action Required"));
            }
            else
            {
                // Update the relationship in db
                int index = _selectCameraDialog.GridCurrentSelectedRowIndex();

                // Column 1 holds the serial number put there by DoGoToSelectCamera.
                string serialNumber = _selectCameraDialog.GetCellText(index, 1);
                string[] codes = _selectCameraDialog.GridSelectedRowCodes();
                if (codes != null && codes.Length > 0)  //  only allow change camera names (not add new camera)
                {
                    DataCache.Instance.AccessDataCache(new DataCacheAccessorUpdateCamera(serialNumber, e.NewContent));
                    _selectCameraDialog.GridSetCellText(index, 0, e.NewContent);
                }
            }
        }

        /// <summary>
        /// Selecting a row enables the textbox, fills it with the row's current name and enables
        /// Select; clearing the selection undoes all three.
        /// </summary>
        void _selectCameraDialog_GridRowSelected(object sender, GridRowSelectedEventArgs e)
        {
            if (e.NumRowsSelected > 0)
            {
                _selectCameraDialog.TextBoxEnabled = true;
                _selectCameraDialog.GridText = _selectCameraDialog.GetCellText(e.SelectedRowIndex, 0);
                _selectCameraDialog.DialogMenu.GetButton("MainPanel", "btnSelect").State = ButtonState.Up;
            }
            else
            {
                _selectCameraDialog.TextBoxEnabled = false;
                _selectCameraDialog.GridText = string.Empty;
                _selectCameraDialog.DialogMenu.GetButton("MainPanel", "btnSelect").State = ButtonState.Disabled;
            }
        }

		/// <summary>
		/// Hides the video control behind the status label and repaints at once rather than waiting
		/// for the next paint.
		/// </summary>
		private void ShowNoConnection()
		{
			this.axMediaControl.Hide();
			this.axMediaControl.SendToBack();
			this.lblNoConnection.Show();
			this.lblNoConnection.BringToFront();
			this.Refresh();
		}

		/// <summary>
		/// Acts only while the label is visible, so the steady stream of frames costs no extra
		/// layout or repaint.
		/// </summary>
		private void HideNoConnection()
		{
			if (this.lblNoConnection.Visible)
			{
				this.lblNoConnection.Hide();
				this.lblNoConnection.SendToBack();
				this.axMediaControl.Show();
				this.axMediaControl.BringToFront();
				this.Refresh();
			}
		}

        /// <summary>
        /// Watchdog: if a frame arrived since the last tick the flag is reset and the video shown,
        /// otherwise the label is shown; with the interval set in Load, one full interval without
        /// frames puts the label up.
        /// </summary>
        private void tmrRefresh_Tick(object sender, EventArgs e)
        {
			if (_receiving)
			{
				this.HideNoConnection();
				_receiving = false;
			}
			else
			{
				this.ShowNoConnection();
			}

            // Are we recording?
            if (_recording)
            {
                // show warning if disk space is low
                if (DriveInfoHelper.GetInfo("\\\\" + _editLibrary.MediaServer + "\\Video").Available <= AppSettingsHelper.LowDiskSpace)
                {
                    // Once free space on the Video share is at or below LowDiskSpace, recording
                    // stops, the button reverts to Record, the partial file is still added to the
                    // library and the user is told.
                    _recording = false;
                    this.axMediaControl.StopRecordMedia();
                    this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Record");
                    _editLibrary.AddNewVideoToLibrary(_recordVideoTitle, @"\\" + _editLibrary.MediaServer + @"\Video\" + _recordVideoTitle + ".asf");
                    ShowMessageReturn(LT.Get("_recordingStoppedMessage"), LT.Get("Information"));
                }
            }
        }

        /// <summary>
        /// Tells the base class which application type this pane is.
        /// </summary>
        protected override void InitialisePaneChild()
        {
            this._ApplicationType = Torrimex.Navsuite.Common.Enumerations.ApplicationType.AXISCamera;
        }

        /// <summary>
        /// Stacks the status label and video control above a hidden, docked browser used only for
        /// the camera's password page; the 5000 ms timer interval here is replaced in Load by the
        /// configured timeout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AXISCameraPaneForm));
            this.axMediaControl = new AxAXISMEDIACONTROLLib.AxAxisMediaControl();
            this.browserControl = new cEXWB();
            this.lblNoConnection = new System.Windows.Forms.Label();
            this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
            this.pnlPane.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axMediaControl)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlPane
            // 
            this.pnlPane.BackColor = System.Drawing.Color.Black;
            this.pnlPane.Controls.Add(this.lblNoConnection);
            this.pnlPane.Controls.Add(this.axMediaControl);
            this.pnlPane.Controls.Add(this.browserControl);
            this.pnlPane.Size = new System.Drawing.Size(592, 624);
            this.pnlPane.Resize += new System.EventHandler(this.pnlPane_Resize);
            this.pnlPane.Controls.SetChildIndex(this.browserControl, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderRight, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderTop, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderBottom, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderLeft, 0);
            this.pnlPane.Controls.SetChildIndex(this.axMediaControl, 0);
            this.pnlPane.Controls.SetChildIndex(this.lblNoConnection, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlMenus, 0);
            this.pnlMenus.Location = new System.Drawing.Point(56, 8);
            this.pnlBorderLeft.Size = new System.Drawing.Size(4, 616);
            this.pnlBorderRight.Location = new System.Drawing.Point(588, 0);
            this.pnlBorderRight.Size = new System.Drawing.Size(4, 624);
            this.pnlBorderTop.Size = new System.Drawing.Size(588, 4);
            this.pnlBorderBottom.Location = new System.Drawing.Point(0, 620);
            this.pnlBorderBottom.Size = new System.Drawing.Size(588, 4);
            this.axMediaControl.Enabled = true;
            this.axMediaControl.Location = new System.Drawing.Point(4, 4);
            this.axMediaControl.Name = "axMediaControl";
            this.axMediaControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMediaControl.OcxState")));
            this.axMediaControl.Size = new System.Drawing.Size(584, 616);
            this.axMediaControl.TabIndex = 11;
            this.axMediaControl.OnNewImage += new System.EventHandler(this.axMediaControl_OnNewImage);
            this.axMediaControl.OnConnectionBroken += new System.EventHandler(this.axMediaControl_OnConnectionBroken);
            this.axMediaControl.OnConnectionFailed += new System.EventHandler(this.axMediaControl_OnConnectionFailed);
            // 
            // browserControl
            // 
            this.browserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browserControl.Location = new System.Drawing.Point(0, 0);
            this.browserControl.LocationUrl = "about:blank";
            this.browserControl.Name = "browserControl";
            this.browserControl.OffLine = false;
            this.browserControl.RegisterAsBrowser = false;
            this.browserControl.RegisterAsDropTarget = false;
            this.browserControl.RegisterForInternalDragDrop = true;
            this.browserControl.SendSourceOnDocumentCompleteWBEx = false;
            this.browserControl.Silent = false;
            this.browserControl.Size = new System.Drawing.Size(592, 624);
            this.browserControl.TabIndex = 3;
            this.browserControl.Text = "cEXWB1";
            this.browserControl.TextSize = Torrimex.Navsuite.Common.UI.BrowserWrapper.TextSizeWB.Medium;
            this.browserControl.Visible = false;
            this.browserControl.WBDOCDOWNLOADCTLFLAG = 112;
            this.browserControl.WBDOCHOSTUIDBLCLK = Torrimex.Navsuite.Common.UI.BrowserWrapper.DOCHOSTUIDBLCLK.DOCHOSTUIDBLCLK_DEFAULT;
            this.browserControl.WBDOCHOSTUIFLAG = 262276;
            this.browserControl.WBAuthenticate += new Torrimex.Navsuite.Common.UI.BrowserWrapper.AuthenticateEventHandler(this.browserControl_WBAuthenticate);
            this.browserControl.DocumentComplete += new Torrimex.Navsuite.Common.UI.BrowserWrapper.DocumentCompleteEventHandler(this.browserControl_DocumentComplete);
            // 
            // lblNoConnection
            // 
            this.lblNoConnection.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoConnection.ForeColor = System.Drawing.Color.White;
            this.lblNoConnection.Location = new System.Drawing.Point(336, 440);
            this.lblNoConnection.Name = "lblNoConnection";
            this.lblNoConnection.Size = new System.Drawing.Size(100, 100);
            this.lblNoConnection.TabIndex = 12;
            this.lblNoConnection.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblNoConnection.Visible = false;
            // 
            // tmrRefresh
            // 
            this.tmrRefresh.Interval = 5000;
            this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
            // 
            // AXISCameraPaneForm
            // 
            this.Name = "AXISCameraPaneForm";
            this._HelpProvider.SetShowHelp(this, false);
            this.Load += new System.EventHandler(this.AXISCameraPaneForm_Load);
            this.pnlPane.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axMediaControl)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fits a 4:3 video box inside the border and centres it, using integer division. For the
        /// designer size 592×624 with a 4-pixel border, 584×616 is available, width 584 gives
        /// height 438, which fits, so the control is 584×438 at (4, 93).
        /// </summary>
        private void pnlPane_Resize(object sender, System.EventArgs e)
        {
            int offset = pnlBorderLeft.Width; // dark border surrounding back to AXIS Network Camera bubble

            int intAvailableHeight = this.pnlPane.Height - offset * 2;
            int intAvailableWidth = this.pnlPane.Width - offset * 2;

            // default AXIS format
            int paneWidth = intAvailableWidth;
            int paneHeight = (paneWidth * 3) / 4;

            // For a wide pane, e.g. 1000×500, 992×492 is available and 992*3/4 = 744 is too tall,
            // so height becomes 492 and width 492*4/3 = 656, placed at (172, 4).
            if (paneHeight > intAvailableHeight) // use height to restrict the other way
            {
                paneHeight = intAvailableHeight;
                paneWidth = (paneHeight * 4) / 3;
            }

            this.axMediaControl.Width = paneWidth;
            this.axMediaControl.Height = paneHeight;

            int intX = (this.pnlPane.Width - paneWidth) / 2;
            int intY = (this.pnlPane.Height - paneHeight) / 2;

            this.axMediaControl.Location = new Point(intX, intY);

            // The status text sometimes hangs around when back to AXIS Network Camera
            this.lblNoConnection.Size = this.axMediaControl.Size;
            // The label takes the video control's exact bounds so it covers the same area when
            // shown.
            this.lblNoConnection.Location = this.axMediaControl.Location;
        }

        private delegate void startDownloadDelegate();

        /// <summary>
        /// Sets the connecting text, starts the password-then-connect step, shows the label until
        /// frames arrive, then starts the watchdog with AxisCameraSafetyTimeout as its interval.
        /// </summary>
        private void AXISCameraPaneForm_Load(object sender, System.EventArgs e)
        {
            this.lblNoConnection.Text = LT.Get("Connecting to video source...");
            this.SetCameraPassword();
            this.ShowNoConnection();

            this.tmrRefresh.Interval = AppSettingsHelper.AxisCameraSafetyTimeout;
            this.tmrRefresh.Start();
			System.Windows.Forms.Application.DoEvents();

        }

        /// <summary>
        /// With no URL the pane is marked unavailable with a notice; otherwise the control gets the
        /// URL, user root and the configured password and starts playing.
        /// </summary>
        private void ConnectCamera()
        {
            try
            {
                if (axisCamera == String.Empty)
                {
                    this.Available = false;
                    this.Notices = new string[] { LT.Get("No cameras available") };
                }
                else
                {
                    if (!this.Available)
                    {
                        this.Available = true;
                    }

                    this.axMediaControl.MediaURL = axisCamera;
                    this.axMediaControl.MediaUsername = "root";
                    this.axMediaControl.MediaPassword = axisPassword;
                    this.axMediaControl.Play();
                }
            }
            finally
            {
                // Clearing the flag even when Play throws means the next tick shows the label
                // unless a frame has arrived by then.
                _receiving = false;
            }
        }

        /// <summary>
        /// Stops any recording (resetting the button and adding the file to the library) and then
        /// the stream; it does nothing while the pane is being disposed.
        /// </summary>
        private void DisconnectCamera()
        {
			// Do not try to disconnect while being disposed.
			if (this.Disposing)
				return;

            try
            {
                if (this._recording)
                {
                    this.axMediaControl.StopRecord();
                    this._recording = false;
                    this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Record");
                    _editLibrary.AddNewVideoToLibrary(_recordVideoTitle, @"\\" + _editLibrary.MediaServer + @"\Video\" + _recordVideoTitle + ".asf");
                }

                this.axMediaControl.Stop();
            }
            finally
            {
                _receiving = false;
            }
        }

        /// <summary>
        /// Only navigates the hidden browser to the camera's root password page; the stream is
        /// connected later in browserControl_DocumentComplete, so an empty host means no connection
        /// is tried.
        /// </summary>
        private void SetCameraPassword()
        {
            if (axisIPAddress == string.Empty)
                return;

            this.browserControl.Navigate("http://" + axisIPAddress + "/pwdroot/pwdRoot.shtml");
        }

        /// <summary>
        /// Answers the camera pages' HTTP login challenge with root and the configured password so
        /// no login prompt appears.
        /// </summary>
        private void browserControl_WBAuthenticate(object sender, AuthenticateEventArgs e)
        {
            e.handled = true;
            e.username = "root";
            e.password = axisPassword;
        }

        /// <summary>
        /// Occurs when the associated WebBrowser has finished loading the document.
        /// </summary>
        private void browserControl_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {
            // The browser's initial about:blank load is ignored, so only camera pages lead to a
            // connection.
            if (e.url != "about:blank")
            {
                // A pwd input means the page is asking for a password, so both pwd and pwd_confirm
                // get the configured value and the page's saveData script runs before connecting.
                IHTMLElement element = (IHTMLElement)browserControl.GetElementsByTagName(false, "input").item("pwd", 0);
                if (element != null) // password required as have just changed password
                {
                    element.setAttribute("value", axisPassword, 0);

                    element = (IHTMLElement)browserControl.GetElementsByTagName(false, "input").item("pwd_confirm", 0);
                    element.setAttribute("value", axisPassword, 0);
                    browserControl.InvokeScript("saveData", null);
                    ConnectCamera();
                    // Set after ConnectCamera has cleared it, so the next tick hides the label and
                    // resets the flag, giving one extra interval before the label can appear.
                    _receiving = true;
                }
                else // camera password has already been changed (no password required)
                {
                    ConnectCamera();
                }
            }
        }

        protected override void RefreshTheme()
        {
            base.RefreshTheme();
        }

        /// <summary>
        /// Showing the pane reruns the password-then-connect step; hiding it stops the stream and
        /// any recording.
        /// </summary>
        protected override void OnVisibleChanged( EventArgs e )
        {
            base.OnVisibleChanged( e );
            if ( Visible )
            {
                this.SetCameraPassword();
                return;
            }
            this.DisconnectCamera();
        }

        public override void SetMute( bool muteOn )
        {
            base.SetMute( muteOn );
            if (this.axMediaControl != null)
            {
                // Guarded because Dispose sets the control to null.
                this.axMediaControl.Mute = muteOn;
            }
        }

        public void ToggleFullScreen()
        {
            this.axMediaControl.FullScreen = !this.axMediaControl.FullScreen;
        }

        public override void ReturnFromFullScreen()
        {
            this.axMediaControl.FullScreen = false;
        }

        public override bool IsFullScreen()
        {
            return this.axMediaControl.FullScreen;
        }

        /// <summary>
        /// Sends a pan, tilt or zoom command to the current camera through its HTTP interface, without waiting.
        /// </summary>
        public void SendPanTiltZoom(string command)
        {
            if (axisIPAddress == string.Empty)
                return;

            System.Net.WebClient client = new System.Net.WebClient();
            client.Credentials = new System.Net.NetworkCredential("root", axisPassword);
            // The method returns before the request ends, so the client is disposed in its own
            // completion handler.
            client.DownloadDataCompleted += delegate { client.Dispose(); };
            client.DownloadDataAsync(new Uri("http://" + axisIPAddress + "/axis-cgi/com/ptz.cgi?" + command));
        }

        /// <summary>
        /// An empty name does nothing, a name already in the library is rejected, and any other
        /// name starts recording to \\MediaServer\Video\&lt;name&gt;.asf with the button showing
        /// Stop; editForm is cleared in every case.
        /// </summary>
        private void edit_Form_ContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            // Saving a video
            if (e.NewContent != string.Empty)
            {
                if (_editLibrary.VideoExistsInLibrary(e.NewContent))
                {
                    ShowMessageReturn(LT.Get("_videoExistsMsg") + " " + e.NewContent, LT.Get("Invalid Name"));
                }
                else
                {
                    _recordVideoTitle = e.NewContent;

                    this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Stop");

                    // The flag and button are set before the start call so the catch block can put
                    // both back if StartRecordMedia throws.
                    _recording = true;

                    try
                    {
                        this.axMediaControl.StartRecordMedia(@"\\" + _editLibrary.MediaServer + @"\Video\" + e.NewContent + ".asf", 16, "");
                    }
                    catch (Exception ex)
                    {
                        _recording = false;
                        this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Record");
                        ShowMessageReturn(ex.Message, LT.Get("Error"));
                    }
                }
            }

            editForm = null;
        }

        private void edit_Form_EditFormClosed(object sender, System.EventArgs e)
        {
            editForm = null;
        }

        /// <summary>
        /// Switches to each camera whose name matches and reruns the password step; if several
        /// match, the last one is kept, each starting its own navigation.
        /// </summary>
        [EventHandler(typeof(AxisCameraAddedEventArgs))]
        private void OnCameraAdded(String cameraName)
        {
            foreach (AxisCamera camera in AxisCameraManager.Instance.AxisCameras)
            {
                if (camera.CameraName == cameraName)
                {
                    this.Available = true;
                    this.axisCamera = camera.CameraURL;
                    this.axisIPAddress = this.GetIPAddress(this.axisCamera);
                    this.SetCameraPassword(); 
                }
            }
        }

        [EventHandler(typeof(AxisCameraRemovedEventArgs))]
        private void OnCameraRemoved(String cameraName)
        {
			// if we removed a camera, we need to know whether we still have other cameras available
			AxisCamera[] cameras = AxisCameraManager.Instance.AxisCameras;

			// are there any cameras left?
			if (cameras.Length == 0)
			{
				// The stream and any recording are stopped before the URL is cleared, so a later
				// ConnectCamera reports no cameras.
				this.DisconnectCamera();
				// no more cameras available
				axisCamera = String.Empty;
				axisIPAddress = String.Empty;

                this.Available = false;
                Notices = new string[] { LT.Get("No cameras available") };
			}
			else
			{
				// one or more cameras remain, if our currently selected camera has been
				// removed, default to the first in our list
				bool currentCameraRemoved = true;

				foreach (AxisCamera camera in cameras)
				{
					if (this.axisCamera == camera.CameraURL)
					{
						currentCameraRemoved = false;
						break;
					}
				}

				if (currentCameraRemoved)
				{
					// current camera was removed, default to one that is left
					foreach (AxisCamera camera in cameras)
					{
						// The return inside the loop means the first remaining camera is always
						// the one chosen.
						this.DisconnectCamera();
						this.axisCamera = camera.CameraURL;
						this.axisIPAddress = this.GetIPAddress(this.axisCamera);
						this.SetCameraPassword();
                        return;
					}
				}

				// otherwise we have removed a camera that wasn't currently selected, so
				// do nothing as the connection should remain valid
			}
        }

        /// <summary>
        /// Deactivating the pane also closes an open recording-name dialog.
        /// </summary>
        public override void DeactivatePane()
        {
            base.DeactivatePane();

            if (editForm != null)
            {
                editForm.Close();
                editForm = null;
            }
        }

        /// <summary>
        /// Toggles recording: when idle it checks free space on the share and opens the name
        /// dialog, and recording actually starts in edit_Form_ContentChanged; when recording it
        /// stops and adds the file to the library. Any exception is shown as an error message.
        /// </summary>
        public void DoRecord()
        {
            // can't record without a media server access as the destination folder
            if (_editLibrary.MediaServer == string.Empty)
                return;

            try
            {
                if (!_recording)
                {
                    // if the disk space is low, show a warning
                    if (DriveInfoHelper.GetInfo("\\\\" + _editLibrary.MediaServer + "\\Video").Available <= AppSettingsHelper.LowDiskSpace)
                    {
                        this.ShowMessageReturn(LT.Get("_networkVideoLowDiskSpace"), LT.Get("Warning"));
                    }
                    else
                    {
                        editForm = new NavTextboxEditDialog(string.Empty);
                        editForm.DialogMenu = new SoftKeyMenu();
                        editForm.Cursor = this.Cursor;

                        editForm.ContentChanged += new NavTextboxContentChangedEventHandler(edit_Form_ContentChanged);
                        editForm.EditFormClosed += new EditFormClosedDelegate(edit_Form_EditFormClosed);

                        editForm.Size = _currentTheme.GetSize(ThemeSize.StandardDialogRegion);
                        editForm.Location = this.DialogLocation;
                        editForm.ValidationType = ValidationType.FileName;
                        editForm.CurrentTheme = _currentTheme;

                        editForm.SetupSoftKeyMenu();
                        editForm.Show();
                    }
                }
                else // Then stop the recording
                {
                    this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Record");

                    _recording = false;

                    this.axMediaControl.StopRecordMedia();

                    _editLibrary.AddNewVideoToLibrary(_recordVideoTitle, @"\\" + _editLibrary.MediaServer + @"\Video\" + _recordVideoTitle + ".asf");
                }
            }
            catch (Exception ex)
            {
                this.ShowMessageReturn(ex.Message, LT.Get("Error"));
            }
        }

        /// <summary>
        /// Ignored when the media server is this machine; otherwise, if the server is missing from
        /// the new node list while recording, recording stops and the button resets, and this path
        /// does not add the file to the library.
        /// </summary>
        [EventHandler(typeof(AvailableNodesChangedEventArgs))]
        private void OnAvailableNodesChanged(List<string> availableNodeList, List<string> previousAvailableNodeList)
        {
            if (_editLibrary.MediaServer == System.Environment.MachineName)
                return;

            bool found = false;
            foreach (string item in availableNodeList)
            {
                if (_editLibrary.MediaServer == item)
                {
                    found = true;
                }
            }

            if (!found && _recording)
            {
                _recording = false;

                this.axMediaControl.StopRecordMedia();

                this.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text = LT.Get("Record");
            }
        }

        #region PaneBaseControl Overrides

        /// <summary>
        /// Called by the system to give the pane an opportunity to release
        /// critical resources, such as file handles.
        /// </summary>
        public override void Cleanup()
        {
        }

        /// <summary>
        /// Asks the base class to centre the menu indicator for this pane.
        /// </summary>
        protected override Applications.Common.MenuIndicatorMode UseMenuIndicator()
        {
            return Applications.Common.MenuIndicatorMode.Centre;
        }

        #endregion
    }
}
