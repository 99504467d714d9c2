/*
 * Inserts or renames a camera row in a cached NetworkVideo dataset by serial number. The
 * constructor stores the name, the serial number and the dataset type the cache must supply.
 * AccessCache then applies the change and returns the serial number.
 */
using System;
using System.Data;

using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.Data.GlobalData;

namespace Torrimex.Navsuite.Applications.AXISCamera
{
    [Serializable]
    public class DataCacheAccessorUpdateCamera : BaseCacheAccessor
    {
        private string _CameraName;
        private string _SerialNumber;

        public DataCacheAccessorUpdateCamera(string serialNumber, string name)
        {
            _CameraName = name;
            _SerialNumber = serialNumber;
            _RequiredDataSetName = "Torrimex.Navsuite.Data.GlobalData.NetworkVideo";
        }

        public override object AccessCache(DataSet dataSet)
        {
            // The cast gives null for any DataSet that is not a NetworkVideo.
            NetworkVideo ds = dataSet as NetworkVideo;

            NetworkVideo.NetworkCameraRow edited =
                ds.NetworkCamera.FindByCameraSerialNumber(_SerialNumber);

            // When a row already has this serial number, only its name is overwritten.
            if (edited != null)
            {
                edited.CameraName = _CameraName;
            }
            else
            {
                edited = ds.NetworkCamera.NewNetworkCameraRow();

                edited.CameraName = _CameraName;
                edited.CameraSerialNumber = _SerialNumber;

                ds.NetworkCamera.AddNetworkCameraRow(edited);
            }

            // Both branches return the serial number passed to the constructor.
            return edited.CameraSerialNumber;
        }
    }
}
