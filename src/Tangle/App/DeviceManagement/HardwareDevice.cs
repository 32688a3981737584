namespace Tangle.App.DeviceManagement
{
    public class HardwareDevice
    {
        public string DeviceId { get; }
        public string DeviceName { get; }

        public HardwareDevice(string deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }
    }

    /// <summary>
    /// The devices of one kind and the one in use.
    /// </summary>
    public interface IDeviceSupplier<T>
    {
        T[] GetAvailableDevices();
        bool SetDeviceByID(string deviceID);
        bool SetDeviceByName(string name);
        T SetDeviceToDefault();
        /// <summary>
        /// Null when there is none.
        /// </summary>
        T GetCurrentDevice();
    }

    public interface IVideoDeviceSupplier<T> : IDeviceSupplier<T>
    {
    }

    public interface IAudioPlaybackDeviceSupplier<T> : IDeviceSupplier<T>
    {
    }

    public interface IAudioRecordingDeviceSupplier<T> : IDeviceSupplier<T>
    {
    }
}
