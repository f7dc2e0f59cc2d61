/*
 * Immutable pair of a camera's device id and display name, set once in the constructor; the name
 * labels dropdown options.
 */
namespace EvnoTra.SecuritySystems.Cameras
{
    public struct SecurityCameraData
    {
        public string DeviceId { get; }
        public string DeviceName { get; }

        public SecurityCameraData(string deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }
    }
}
