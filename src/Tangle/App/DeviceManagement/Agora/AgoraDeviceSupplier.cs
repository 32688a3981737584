/*
 * Wraps one kind of Agora device (video, playback or recording) behind IDeviceSupplier by holding
 * three engine delegates: one to list devices, one to set one by id, and one to read the current
 * id. Each operation lists the devices fresh from the engine and maps them to HardwareDevice, so
 * no device state is cached here. The three subclasses differ only in which device manager methods
 * they bind.
 */
using System;
using System.Linq;
using Agora.Rtc;
using Tangle.App.Streaming.Agora;

namespace Tangle.App.DeviceManagement.Agora
{
    /// <summary>
    /// One kind of device of the Agora engine: its list, its choice and the device in use. The
    /// first listed device is the default.
    /// </summary>
    public abstract class AgoraDeviceSupplier : IDeviceSupplier<HardwareDevice>
    {
        /// <summary>
        /// Matches the engine getters, which write the current id through the ref parameter; the
        /// int they return is ignored by GetCurrentDevice.
        /// </summary>
        protected delegate int DeviceGetter(ref string deviceId);

        private readonly Func<DeviceInfo[]> _list;
        private readonly Func<string, int> _set;
        private readonly DeviceGetter _get;

        protected AgoraDeviceSupplier(Func<DeviceInfo[]> list, Func<string, int> set, DeviceGetter get)
        {
            _list = list;
            _set = set;
            _get = get;
        }

        /// <summary>
        /// Each call enumerates the engine again, so a device plugged in since the last call
        /// appears here.
        /// </summary>
        public HardwareDevice[] GetAvailableDevices() => _list().Select(d => new HardwareDevice(d.deviceId, d.deviceName)).ToArray();

        /// <summary>
        /// Null or empty ids are rejected without calling the engine; the engine's result counts as
        /// success only when it is 0.
        /// </summary>
        public bool SetDeviceByID(string deviceID) => !string.IsNullOrEmpty(deviceID) && _set(deviceID) == 0;

        public bool SetDeviceByName(string name)
        {
            // Names are matched exactly, and if two devices share a name the first listed one is
            // chosen.
            var device = GetAvailableDevices().FirstOrDefault(d => d.DeviceName == name);
            return device != null && SetDeviceByID(device.DeviceId);
        }

        public HardwareDevice SetDeviceToDefault()
        {
            var device = GetAvailableDevices().FirstOrDefault();
            // Returns null both when no device is listed and when the engine refuses the first
            // one.
            return device != null && SetDeviceByID(device.DeviceId) ? device : null;
        }

        public HardwareDevice GetCurrentDevice()
        {
            string deviceId = null;
            _get(ref deviceId);
            // Null when the getter leaves the id null or reports an id no longer in the list.
            return GetAvailableDevices().FirstOrDefault(d => d.DeviceId == deviceId);
        }
    }

    public class AgoraVideoDeviceSupplier : AgoraDeviceSupplier, IVideoDeviceSupplier<HardwareDevice>
    {
        /// <summary>
        /// Binds the base's list, set and get delegates to the video device manager's methods.
        /// </summary>
        public AgoraVideoDeviceSupplier(AgoraEngineInstance agora) : base(agora.Engine.GetVideoDeviceManager().EnumerateVideoDevices,
            agora.Engine.GetVideoDeviceManager().SetDevice, agora.Engine.GetVideoDeviceManager().GetDevice)
        {
        }
    }

    public class AgoraAudioPlaybackDeviceSupplier : AgoraDeviceSupplier, IAudioPlaybackDeviceSupplier<HardwareDevice>
    {
        public AgoraAudioPlaybackDeviceSupplier(AgoraEngineInstance agora) : base(agora.Engine.GetAudioDeviceManager().EnumeratePlaybackDevices,
            agora.Engine.GetAudioDeviceManager().SetPlaybackDevice, agora.Engine.GetAudioDeviceManager().GetPlaybackDevice)
        {
        }
    }

    public class AgoraAudioRecordingDeviceSupplier : AgoraDeviceSupplier, IAudioRecordingDeviceSupplier<HardwareDevice>
    {
        public AgoraAudioRecordingDeviceSupplier(AgoraEngineInstance agora) : base(agora.Engine.GetAudioDeviceManager().EnumerateRecordingDevices,
            agora.Engine.GetAudioDeviceManager().SetRecordingDevice, agora.Engine.GetAudioDeviceManager().GetRecordingDevice)
        {
        }
    }
}
