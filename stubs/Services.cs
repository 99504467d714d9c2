// Stand-ins for the Navsuite host's services that the application calls: settings and helpers, the
// camera device manager, the data cache and its NetworkVideo data set, the event mediator, the
// entertainment video library and language translation (English only). Settings come from appSettings.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;

namespace Torrimex.Navsuite.Common
{
    public static class Enumerations
    {
        public enum ApplicationType { AXISCamera }
    }

    public sealed class NetworkAvailabilityHandler
    {
        public static readonly NetworkAvailabilityHandler Instance = new NetworkAvailabilityHandler();

        public bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }

    public static class AppSettingsHelper
    {
        /// <summary>Free bytes on the media server below which recording stops.</summary>
        public static long LowDiskSpace { get; set; } = long.Parse(Setting("LowDiskSpace", "0"));

        public static int AxisCameraSafetyTimeout { get; set; } = int.Parse(Setting("AxisCameraSafetyTimeout", "5000"));

        internal static string Setting(string name, string fallback)
        {
            return ConfigurationManager.AppSettings[name] ?? fallback;
        }
    }

    public class DriveSpace
    {
        public long Available;
    }

    public static class DriveInfoHelper
    {
        /// <summary>Free space where path lies, a \\server\share\... path mapping into NetworkShareRoot.</summary>
        public static DriveSpace GetInfo(string path)
        {
            string local = LocalPath(path);
            DriveInfo drive = DriveInfo.GetDrives().Where(d => d.IsReady && local.StartsWith(d.RootDirectory.FullName))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).First();
            return new DriveSpace { Available = drive.AvailableFreeSpace };
        }

        internal static string LocalPath(string path)
        {
            string[] parts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppSettingsHelper.Setting("NetworkShareRoot", "share"));
            return Path.Combine(new[] { root }.Concat(parts.Skip(2)).ToArray());
        }
    }
}

namespace Torrimex.Navsuite.DeviceManagement
{
    /// <summary>Reads the cameras the device manager knows from the AxisCameras setting.</summary>
    internal static class AxisCameraSettings
    {
        internal static IEnumerable<Common.AxisCamera> Read()
        {
            foreach (string entry in Navsuite.Common.AppSettingsHelper.Setting("AxisCameras", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split(',');
                yield return new Common.AxisCamera { CameraName = fields[0], SerialNumber = fields[1], CameraModel = fields[2], CameraURL = fields[3] };
            }
        }
    }
}

namespace Torrimex.Navsuite.DeviceManagement.Common
{
    public class AxisCamera
    {
        public string CameraName { get; set; }
        public string SerialNumber { get; set; }
        public string CameraModel { get; set; }
        public string CameraURL { get; set; }
    }

    public sealed class AxisCameraManager
    {
        public static readonly AxisCameraManager Instance = new AxisCameraManager();
        private readonly List<AxisCamera> _cameras = new List<AxisCamera>(AxisCameraSettings.Read());

        public AxisCamera[] AxisCameras
        {
            get { lock (this._cameras) return this._cameras.ToArray(); }
        }

        public void Add(AxisCamera camera)
        {
            lock (this._cameras) this._cameras.Add(camera);
            EventMediatorFacade.Publish(new AxisCameraAddedEventArgs(camera.CameraName));
        }

        public void Remove(string cameraName)
        {
            lock (this._cameras) this._cameras.RemoveAll(c => c.CameraName == cameraName);
            EventMediatorFacade.Publish(new AxisCameraRemovedEventArgs(cameraName));
        }
    }
}

namespace Torrimex.Navsuite.DataCaching
{
    [Serializable]
    public abstract class BaseCacheAccessor
    {
        protected internal string _RequiredDataSetName;

        public abstract object AccessCache(DataSet dataSet);
    }

    /// <summary>The host's in-memory data sets, one of each type, found by type name.</summary>
    public sealed class DataCache
    {
        public static readonly DataCache Instance = new DataCache();
        private readonly Dictionary<string, DataSet> _dataSets = new Dictionary<string, DataSet>();

        public DataSet GetDataSet(Type dataSetType, bool create)
        {
            lock (this._dataSets)
            {
                DataSet dataSet;
                if (!this._dataSets.TryGetValue(dataSetType.FullName, out dataSet) && create)
                {
                    dataSet = (DataSet)Activator.CreateInstance(dataSetType);
                    this._dataSets.Add(dataSetType.FullName, dataSet);
                }
                return dataSet;
            }
        }

        public object AccessDataCache(BaseCacheAccessor accessor)
        {
            lock (this._dataSets)
            {
                DataSet dataSet = this._dataSets[accessor._RequiredDataSetName];
                lock (dataSet)
                {
                    return accessor.AccessCache(dataSet);
                }
            }
        }
    }
}

namespace Torrimex.Navsuite.Data
{
    /// <summary>The names of the Navsuite's data sets.</summary>
    internal static class DataSetNames
    {
        internal const string NetworkVideo = "NetworkVideo";
    }
}

namespace Torrimex.Navsuite.Data.GlobalData
{
    /// <summary>Typed data set: the names given to network cameras, by serial number.</summary>
    public class NetworkVideo : DataSet
    {
        public NetworkVideo()
        {
            this.DataSetName = DataSetNames.NetworkVideo;
            this.NetworkCamera = new NetworkCameraDataTable();
            this.Tables.Add(this.NetworkCamera);
        }

        public NetworkCameraDataTable NetworkCamera { get; private set; }

        public class NetworkCameraDataTable : DataTable
        {
            public NetworkCameraDataTable() : base("NetworkCamera")
            {
                this.PrimaryKey = new[] { this.Columns.Add("CameraSerialNumber", typeof(string)) };
                this.Columns.Add("CameraName", typeof(string));
            }

            public NetworkCameraRow FindByCameraSerialNumber(string cameraSerialNumber)
            {
                return (NetworkCameraRow)this.Rows.Find(cameraSerialNumber);
            }

            public NetworkCameraRow NewNetworkCameraRow()
            {
                return (NetworkCameraRow)this.NewRow();
            }

            public void AddNetworkCameraRow(NetworkCameraRow row)
            {
                this.Rows.Add(row);
            }

            protected override Type GetRowType()
            {
                return typeof(NetworkCameraRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new NetworkCameraRow(builder);
            }
        }

        public class NetworkCameraRow : DataRow
        {
            internal NetworkCameraRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string CameraSerialNumber
            {
                get { return (string)this["CameraSerialNumber"]; }
                set { this["CameraSerialNumber"] = value; }
            }

            public string CameraName
            {
                get { return (string)this["CameraName"]; }
                set { this["CameraName"] = value; }
            }
        }
    }
}

namespace Torrimex.Navsuite.EventMediatorInterface
{
    /// <summary>Marks a subscriber's method that handles the event args of type EventType.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(Type eventType)
        {
            this.EventType = eventType;
        }

        public Type EventType { get; private set; }
    }
}

namespace Torrimex.Navsuite.EventMediatorPublishableEvents
{
    public class AxisCameraAddedEventArgs : EventArgs
    {
        public readonly string CameraName;

        public AxisCameraAddedEventArgs(string cameraName)
        {
            this.CameraName = cameraName;
        }
    }

    public class AxisCameraRemovedEventArgs : EventArgs
    {
        public readonly string CameraName;

        public AxisCameraRemovedEventArgs(string cameraName)
        {
            this.CameraName = cameraName;
        }
    }

    public class AvailableNodesChangedEventArgs : EventArgs
    {
        public readonly List<string> AvailableNodes;
        public readonly List<string> PreviousAvailableNodes;

        public AvailableNodesChangedEventArgs(List<string> availableNodes, List<string> previousAvailableNodes)
        {
            this.AvailableNodes = availableNodes;
            this.PreviousAvailableNodes = previousAvailableNodes;
        }
    }
}

namespace Torrimex.Navsuite.EventMediator
{
    /// <summary>Calls each subscriber's handlers of a published event with the values its args carry, in order.</summary>
    public static class EventMediatorFacade
    {
        private static readonly List<Tuple<object, MethodInfo, bool>> _handlers = new List<Tuple<object, MethodInfo, bool>>();

        /// <summary>Registers the subscriber's [EventHandler] methods; onOwnThread: call them on a control's thread.</summary>
        public static void Subscribe(object subscriber, bool onOwnThread)
        {
            foreach (MethodInfo method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.IsDefined(typeof(EventHandlerAttribute), true))
                {
                    lock (_handlers) _handlers.Add(Tuple.Create(subscriber, method, onOwnThread));
                }
            }
        }

        public static void Publish(EventArgs args)
        {
            object[] values = args.GetType().GetFields().OrderBy(f => f.MetadataToken).Select(f => f.GetValue(args)).ToArray();
            Tuple<object, MethodInfo, bool>[] handlers;
            lock (_handlers)
            {
                // a disposed pane is gone from the host: it hears no more
                _handlers.RemoveAll(h => h.Item1 is Control && ((Control)h.Item1).IsDisposed);
                handlers = _handlers.Where(h => h.Item2.GetCustomAttribute<EventHandlerAttribute>().EventType == args.GetType()).ToArray();
            }
            foreach (Tuple<object, MethodInfo, bool> handler in handlers)
            {
                Control control = handler.Item1 as Control;
                MethodInvoker call = delegate { handler.Item2.Invoke(handler.Item1, values); };
                if (handler.Item3 && control != null && control.InvokeRequired)
                {
                    control.Invoke(call);
                }
                else
                {
                    call();
                }
            }
        }
    }
}

namespace Torrimex.Navsuite.Applications.Entertainment
{
    public delegate void MediaLocationChangedDelegate(object sender, MediaLocationChangedEventArgs e);

    public class MediaLocationChangedEventArgs : EventArgs
    {
        public string NewLocation;
    }

    /// <summary>The program's one video library: titles and the files they play from.</summary>
    public class EditLibraryController
    {
        private static readonly Dictionary<string, string> _videos = new Dictionary<string, string>();

        public EditLibraryController(object owner)
        {
            this.MediaServer = Navsuite.Common.AppSettingsHelper.Setting("MediaServer", string.Empty);
        }

        /// <summary>Raised when the media server's library moves; the setting does not move here.</summary>
        public event MediaLocationChangedDelegate MediaLocationChanged;

        public string MediaServer { get; set; }

        public bool VideoExistsInLibrary(string title)
        {
            lock (_videos) return _videos.ContainsKey(title);
        }

        public void AddNewVideoToLibrary(string title, string path)
        {
            lock (_videos) _videos[title] = path;
        }
    }
}

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>English only: the text itself, or the sentence for a message id that starts with _.</summary>
    public static class LT
    {
        private static readonly Dictionary<string, string> _messages = new Dictionary<string, string>
        {
            { "_sourceExistsMsg", "There is already a video source named" },
            { "_videoExistsMsg", "There is already a video in the library named" },
            { "_recordingStoppedMessage", "The media server is low on disk space: recording has stopped and the video is in the library." },
            { "_networkVideoLowDiskSpace", "The media server is low on disk space: recording cannot start." },
        };

        public static string Get(string text)
        {
            string message;
            return _messages.TryGetValue(text, out message) ? message : text;
        }
    }
}
