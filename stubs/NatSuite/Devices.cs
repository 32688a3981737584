// Stand-in for NatDevice (NatSuite.Devices, 1.x): the microphones (AudioDevice) and cameras (CameraDevice) of the
// stand-in device list, found through MediaDeviceQuery. The query's cursor starts at the first match and Advance
// moves it on, wrapping round.
using System;
using System.Linq;
using StandIn;

namespace NatSuite.Devices
{
    public interface IMediaDevice
    {
        string uniqueID { get; }
        string name { get; }
        bool defaultForMediaType { get; }
    }

    public sealed class AudioDevice : IMediaDevice
    {
        readonly StandInDevice device;

        internal AudioDevice(StandInDevice device) => this.device = device;

        public string uniqueID => device.Id;
        public string name => device.Name;
        public bool defaultForMediaType => device.IsDefault;
    }

    public sealed class CameraDevice : IMediaDevice
    {
        readonly StandInDevice device;

        internal CameraDevice(StandInDevice device) => this.device = device;

        public string uniqueID => device.Id;
        public string name => device.Name;
        public bool defaultForMediaType => device.IsDefault;
    }

    public sealed class MediaDeviceQuery
    {
        readonly IMediaDevice[] devices;
        int index;

        public MediaDeviceQuery(Predicate<IMediaDevice> criterion = null)
        {
            var all = StandInDevices.Of(DeviceKind.Microphone).Select(d => (IMediaDevice)new AudioDevice(d))
                .Concat(StandInDevices.Of(DeviceKind.Camera).Select(d => new CameraDevice(d)));
            devices = all.Where(d => criterion == null || criterion(d)).ToArray();
        }

        public int count => devices.Length;
        public IMediaDevice this[int index] => devices[index];
        public IMediaDevice current => index < devices.Length ? devices[index] : null;

        public void Advance()
        {
            if (devices.Length > 0) index = (index + 1) % devices.Length;
        }
    }
}
