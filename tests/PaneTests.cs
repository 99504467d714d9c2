/*
 * xUnit tests that drive the camera pane end to end through Host and the local Camera server. They
 * cover availability, playback, the connecting message, pan/tilt/zoom, full screen, mute,
 * recording rules, media server changes, camera selection and renaming, and camera list changes.
 * Each test builds its own Host in a using block, so the pane is deactivated and the window
 * disposed even when an assertion fails. Recording and renaming tests use fresh GUID names, so
 * files and library or cache rows from earlier runs cannot collide. The expectations assume
 * configured cameras with serials SN1 and SN2 whose image URLs end in camera=1 and camera=2, plus
 * the password "tests-password".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.Applications.Entertainment;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Data.GlobalData;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.DeviceManagement.Common;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Xunit;

namespace Torrimex.Navsuite.Applications.AXISCamera.Tests
{
    public class PaneTests
    {
        /// <summary>
        /// Compared as a substring of Host.Shown, so the wording must match the pane's message
        /// exactly.
        /// </summary>
        private const string Connecting = "Connecting to video source...";
        /// <summary>
        /// Recordings are expected here as the name plus ".asf".
        /// </summary>
        private static readonly string Share = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "share");

        private static NetworkVideo Names
        {
            // Fetched again on every access, so assertions see the cache after each update.
            get { return (NetworkVideo)DataCache.Instance.GetDataSet(typeof(NetworkVideo), true); }
        }

        [Fact]
        public void AvailableOnlyWithACamera()
        {
            AXISCameraApplication application = new AXISCameraApplication();
            // With no cameras the reason is NoCameraDeviceOrDeviceUnavailable, and with one it is
            // NotUnavailable. The manager is left holding only "C", and the next Host restores the
            // starting list.
            Host.SetCameras();
            Assert.Equal(AppUnavailableReason.NoCameraDeviceOrDeviceUnavailable, application.GetAppUnavailableReason(new ChangePaneContentsEventArgs()));
            Host.SetCameras(new AxisCamera { CameraName = "C", SerialNumber = "S", CameraModel = "M", CameraURL = "http://127.0.0.1:18080/" });
            Assert.Equal(AppUnavailableReason.NotUnavailable, application.GetAppUnavailableReason(new ChangePaneContentsEventArgs()));
        }

        [Fact]
        public void PaneOpenedOnFirstCameraPlaysIt()
        {
            using (Camera camera = new Camera())
            using (Host host = new Host())
            {
                // Playback starts asynchronously, so the test pumps until the media control shows.
                Host.PumpUntil(() => host.MediaControl.Visible);
                Assert.Equal("http://127.0.0.1:18080/axis-cgi/jpg/image.cgi?camera=1", host.MediaControl.MediaURL);
                Assert.Equal("tests-password", host.MediaControl.MediaPassword);
                // Both the password page and the first camera's image URL must have reached the
                // local server.
                Assert.Contains("/pwdroot/pwdRoot.shtml", camera.Requests);
                Assert.Contains("/axis-cgi/jpg/image.cgi?camera=1", camera.Requests);
            }
        }

        [Fact]
        public void CameraNotAnsweringShowsConnectingBeforeTheWatchdog()
        {
            // A 60000 ms timeout keeps the timeout out of these waits. With no server listening,
            // the connecting message must appear within 2.5 s, go once Camera starts, and come
            // back within 2.5 s after it is disposed.
            using (Host host = new Host(60000))
            {
                Host.PumpUntil(() => host.Shown.Contains(Connecting), 2500);
                using (new Camera())
                {
                    Host.PumpUntil(() => !host.Shown.Contains(Connecting));
                }
                Host.PumpUntil(() => host.Shown.Contains(Connecting), 2500);
            }
        }

        [Fact]
        public void PanTiltZoomKeysShowTheirPanelAndReachTheCamera()
        {
            using (Camera camera = new Camera())
            using (Host host = new Host())
            {
                host.Press("MainPanel", "btnPanTiltZoom");
                // Opening the pan/tilt/zoom panel hides the main panel's keys until Back is
                // pressed.
                Assert.True(host.Pane.ApplicationMenu.GetButton("PanTiltZoomPanel", "btnBack").Visible);
                Assert.False(host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Visible);
                host.Press("PanTiltZoomPanel", "btnPanLeft");
                host.Press("PanTiltZoomPanel", "btnZoomOut");
                // The pan and zoom requests are sent asynchronously, so the test pumps until both
                // URLs arrive.
                Host.PumpUntil(() => camera.Requests.Contains("/axis-cgi/com/ptz.cgi?move=left") && camera.Requests.Contains("/axis-cgi/com/ptz.cgi?rzoom=-1000"));
                host.Press("PanTiltZoomPanel", "btnBack");
                Assert.True(host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Visible);
            }
        }

        [Fact]
        public void FullScreenToggles()
        {
            using (Host host = new Host())
            {
                host.Press("MainPanel", "btnFullScreen");
                Assert.True(host.Pane.IsFullScreen());
                // In full screen the media control fills its parent's whole client area.
                Assert.Equal(host.MediaControl.Parent.ClientRectangle, host.MediaControl.Bounds);
                host.Pane.ReturnFromFullScreen();
                Assert.False(host.Pane.IsFullScreen());
            }
        }

        [Fact]
        public void SetMuteMutesTheMediaControl()
        {
            using (Host host = new Host())
            {
                host.Pane.SetMute(true);
                Assert.True(host.MediaControl.Mute);
            }
        }

        [Fact]
        public void RecordsToTheMediaServerAndAddsTheVideoToTheLibrary()
        {
            string name = Guid.NewGuid().ToString();
            string file = Path.Combine(Share, name + ".asf");
            using (new Camera())
            using (Host host = new Host())
            {
                // Record opens the name dialog and confirms it; a started recording turns the
                // key's text to "Stop".
                host.Record(name);
                Assert.Equal("Stop", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
                // Waits until the file exists and is non-empty, which shows data is flowing from
                // the camera.
                Host.PumpUntil(() => File.Exists(file) && new FileInfo(file).Length > 0);
                // Pressing the key again stops the recording, and the video must then be in the
                // library.
                host.Press("MainPanel", "btnRecord");
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
                Assert.True(new EditLibraryController(null).VideoExistsInLibrary(name));
                // Hiding the pane must stop the running recording and still add it to the library.
                host.Record(name + "-hidden");
                host.Pane.Visible = false;
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
                Assert.True(new EditLibraryController(null).VideoExistsInLibrary(name + "-hidden"));
                host.Pane.Visible = true;
                // This recording is left running; disposing the Host must stop it, so the library
                // check comes after the using block.
                host.Record(name + "-closed");
            }
            Assert.True(new EditLibraryController(null).VideoExistsInLibrary(name + "-closed"));
        }

        [Fact]
        public void RecordingRefusesAnEmptyNameOrOneInTheLibrary()
        {
            string name = Guid.NewGuid().ToString();
            // Pre-adds a library entry with this name so the second Record call hits the duplicate
            // rule.
            new EditLibraryController(null).AddNewVideoToLibrary(name, name);
            using (Host host = new Host())
            {
                // An empty name is refused without a message check, but no file named ".asf" may
                // appear.
                host.Record(string.Empty);
                host.Record(name);
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
                Assert.Contains("There is already a video in the library named " + name, host.Shown);
                Assert.False(File.Exists(Path.Combine(Share, ".asf")) || File.Exists(Path.Combine(Share, name + ".asf")));
                // A directory at the target file path blocks creating the file, so starting must
                // fail with an error shown and the key still reading "Record".
                Directory.CreateDirectory(Path.Combine(Share, name + "-taken.asf"));
                host.Record(name + "-taken");
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
                Assert.Contains("Error", host.Shown);
            }
        }

        [Fact]
        public void LowDiskSpaceRefusesRecordingAndStopsOneInProgress()
        {
            string name = Guid.NewGuid().ToString();
            using (Host host = new Host())
            {
                // Set after the Host constructor has reset it, so the refusal comes before any
                // name dialog opens.
                AppSettingsHelper.LowDiskSpace = long.MaxValue;
                host.Press("MainPanel", "btnRecord");
                Assert.Empty(Application.OpenForms.OfType<Torrimex.Navsuite.Common.UI.NavTextboxEditDialog>());
                Assert.Contains("low on disk space: recording cannot start", host.Shown);
            }
            using (Host host = new Host(100))
            {
                host.Record(name);
                // Raising the threshold during a recording must stop it. The stopped recording
                // still reaches the library, which is what the pump waits for.
                AppSettingsHelper.LowDiskSpace = long.MaxValue;
                Host.PumpUntil(() => new EditLibraryController(null).VideoExistsInLibrary(name));
                Assert.Contains("recording has stopped", host.Shown);
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
            }
        }

        [Fact]
        public void MediaServerLeavingStopsRecordingUnlessItIsThisMachine()
        {
            using (Host host = new Host())
            {
                // Sets the pane's internal library controller's MediaServer to this machine. The
                // published change that lists this machine must leave the recording running.
                host.Pane._editLibrary.MediaServer = Environment.MachineName;
                host.Record(Guid.NewGuid().ToString());
                EventMediatorFacade.Publish(new AvailableNodesChangedEventArgs(new List<string>(), new List<string> { Environment.MachineName }));
                Assert.Equal("Stop", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
            }
            using (Host host = new Host())
            {
                host.Record(Guid.NewGuid().ToString());
                // With the default MediaServer, this change, listing only "Other" and
                // "MediaServer1", must stop the recording.
                EventMediatorFacade.Publish(new AvailableNodesChangedEventArgs(new List<string> { "Other" }, new List<string> { "Other", "MediaServer1" }));
                Assert.Equal("Record", host.Pane.ApplicationMenu.GetButton("MainPanel", "btnRecord").Text);
            }
        }

        [Fact]
        public void SelectCameraListsCamerasAndConnectsToTheChosenOne()
        {
            // Names SN1 in the cache beforehand, so the dialog's first row shows that name. Each
            // row's first two subitems are name and serial.
            DataCache.Instance.AccessDataCache(new DataCacheAccessorUpdateCamera("SN1", "Bridge camera"));
            using (Camera camera = new Camera())
            using (Host host = new Host())
            {
                host.Press("MainPanel", "btnSelectCamera");
                Assert.Equal(new[] { "Bridge camera|SN1", "AXIS 215 PTZ|SN2" },
                    host.Grid.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text));
                // Select stays disabled until a row is chosen. Choosing the second row closes the
                // dialog (Parent becomes null) and switches playback to camera=2.
                Assert.False(host.Dialog.DialogMenu.GetButton("MainPanel", "btnSelect").Enabled);
                host.Grid.Items[1].Selected = true;
                Host.Press(host.Dialog.DialogMenu, "MainPanel", "btnSelect");
                Assert.Null(host.Dialog.Parent);
                Host.PumpUntil(() => camera.Requests.Contains("/axis-cgi/jpg/image.cgi?camera=2"));
                Assert.EndsWith("camera=2", host.MediaControl.MediaURL);
                host.Press("MainPanel", "btnSelectCamera");
                // Return also closes the dialog, without changing the camera.
                Host.Press(host.Dialog.DialogMenu, "MainPanel", "btnReturn");
                Assert.Null(host.Dialog.Parent);
            }
        }

        [Fact]
        public void RenamingACameraUpdatesItsRowAndRefusesADuplicateName()
        {
            string name = Guid.NewGuid().ToString();
            using (Host host = new Host())
            {
                host.Press("MainPanel", "btnSelectCamera");
                host.Grid.Items[0].Selected = true;
                // Enter on the dialog's text box renames the selected camera in the cache and in
                // its row.
                Host.Enter(host.Dialog, name);
                Assert.Equal(name, Names.NetworkCamera.FindByCameraSerialNumber("SN1").CameraName);
                Assert.Equal(name, host.Grid.Items[0].Text);
                host.Grid.Items[1].Selected = true;
                // Reusing a name already taken is refused with a message; the row keeps its old
                // text, and only one cache row holds the name.
                Host.Enter(host.Dialog, name);
                Assert.Contains("There is already a video source named " + name + ".", host.Shown);
                Assert.Equal("AXIS 215 PTZ", host.Grid.Items[1].Text);
                // GUID text has no quotes, so it can sit inside the filter's quoted literal as it
                // is.
                Assert.Single(Names.NetworkCamera.Select("CameraName='" + name + "'"));
            }
        }

        [Fact]
        public void UpdateCameraAddsANewSerialAndRenamesAKnownOne()
        {
            string serial = Guid.NewGuid().ToString();
            // The first call adds a row for the new serial, and the second renames that same row
            // rather than adding another.
            DataCache.Instance.AccessDataCache(new DataCacheAccessorUpdateCamera(serial, "first"));
            DataCache.Instance.AccessDataCache(new DataCacheAccessorUpdateCamera(serial, "second"));
            Assert.Equal("second", Names.NetworkCamera.FindByCameraSerialNumber(serial).CameraName);
            Assert.Single(Names.NetworkCamera.Select("CameraSerialNumber='" + serial + "'"));
        }

        [Fact]
        public void CamerasRemovedAndAdded()
        {
            using (Camera camera = new Camera())
            using (Host host = new Host())
            {
                Host.PumpUntil(() => host.MediaControl.Visible);
                // Removing this camera makes the pane move on to the camera=2 stream.
                AxisCameraManager.Instance.Remove("Bridge");
                Host.PumpUntil(() => camera.Requests.Contains("/axis-cgi/jpg/image.cgi?camera=2"));
                Host.SetCameras();
                // Example: settled is 300 ms from now and later is 2 s after that. The request
                // count taken at settled must not grow by later, so an empty camera list stops all
                // polling.
                DateTime settled = DateTime.Now.AddMilliseconds(300), later = settled.AddSeconds(2);
                Host.PumpUntil(() => DateTime.Now > settled);
                int requests = camera.Requests.Count;
                Host.PumpUntil(() => DateTime.Now > later);
                Assert.Equal(requests, camera.Requests.Count);
                Assert.False(host.Pane.Available);
                Assert.Contains("No cameras available", host.Shown);
                // Adding a camera again must make the pane available at once and start requesting
                // its camera=3 URL.
                AxisCameraManager.Instance.Add(new AxisCamera { CameraName = "Mast", SerialNumber = "SN3", CameraModel = "M", CameraURL = "http://127.0.0.1:18080/axis-cgi/jpg/image.cgi?camera=3" });
                Assert.True(host.Pane.Available);
                Host.PumpUntil(() => camera.Requests.Contains("/axis-cgi/jpg/image.cgi?camera=3"));
            }
        }
    }
}
