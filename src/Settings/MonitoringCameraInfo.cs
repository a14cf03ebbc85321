/*
 * Immutable description of a camera: its id, name and IP address.
 */
using System;

namespace MiroNex.Settings
{
    [Serializable]
    public class MonitoringCameraInfo : IEquatable<MonitoringCameraInfo>
    {
        public Guid CameraId { get; }
        public string CameraName { get; }
        public string CameraIp { get; }

        public MonitoringCameraInfo(string cameraName, string cameraIp, Guid cameraId)
        {
            CameraId = cameraId;
            CameraName = cameraName;
            CameraIp = cameraIp;
        }

        /// <summary>
        /// Two instances are equal only when id, name and IP all match, with strings compared
        /// case-sensitively; a null argument is never equal.
        /// </summary>
        public bool Equals(MonitoringCameraInfo other)
        {
            if (other == null)
                return false;

            if (CameraId != other.CameraId)
                return false;

            if (CameraName != other.CameraName)
                return false;

            if (CameraIp != other.CameraIp)
                return false;

            return true;
        }
    }
}
