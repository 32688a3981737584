/*
 * Lists media devices of type TNatType as HardwareDevice records and keeps one device selected for
 * capture. Each setter builds a filtered MediaDeviceQuery and hands it to SetDevice, which stores
 * the first match only if one exists. GetCurrentDevice falls back to the default TNatType device
 * when nothing is selected yet.
 */
using NatSuite.Devices;

namespace Tangle.App.DeviceManagement.Nat
{
    using System.Runtime.ExceptionServices;

    /// <summary>
    ///     Supplies a device to be used during capture.
    /// </summary>
    /// <typeparam name="TNatType">
    ///     The type of Nat device to be searched for and supplied.
    /// </typeparam>
    public class NatDeviceSupplier<TNatType> : IDeviceSupplier<HardwareDevice>
        where TNatType : IMediaDevice
    {
        /// <summary>
        /// Null until a setter finds a match.
        /// </summary>
        private IMediaDevice currentDevice;

        private HardwareDevice CurrentDeviceAsHardwareDevice
        {
            // Builds a fresh HardwareDevice from the stored device's ID and name on every read.
            get { return new HardwareDevice(this.currentDevice.uniqueID, this.currentDevice.name); }
        }

        public HardwareDevice[] GetAvailableDevices()
        {
            var query = new MediaDeviceQuery(device => device is TNatType);

            // The array is sized to the query count, so no matching devices gives an empty array.
            var devices = new HardwareDevice[query.count];
            for (int i = 0; i < query.count; i++)
            {
                var name = query[i].name;
                var deviceID = query[i].uniqueID;
                devices[i] = new HardwareDevice(deviceID, name);
            }

            return devices;
        }
        
        public bool SetDeviceByName(string name)
        {
            var query = new MediaDeviceQuery(device => device.name == name);
            return this.SetDevice(query);
        }

        public bool SetDeviceByID(string deviceID)
        {
            var query = new MediaDeviceQuery(device => device.uniqueID == deviceID);
            return this.SetDevice(query);
        }

        public HardwareDevice SetDeviceToDefault()
        {
            var query = new MediaDeviceQuery(device => device is TNatType && ((TNatType) device).defaultForMediaType);
            // This call cannot loop back into SetDeviceToDefault, because a successful SetDevice
            // has already set currentDevice.
            return this.SetDevice(query) ? this.GetCurrentDevice() : null;
        }

        private bool SetDevice(MediaDeviceQuery query)
        {
            // With zero matches this returns false before currentDevice is assigned, so the
            // earlier selection is kept.
            if (query.count == 0)
            {
                return false;
            }
            
            // The query's cursor starts at its first matching device.
            this.currentDevice = query.current;
            return true;
        }

        public HardwareDevice GetCurrentDevice()
        {
            if (this.currentDevice == null)
            {
                // If no default device exists, currentDevice stays null and the next check returns
                // null.
                SetDeviceToDefault();
            }

            if (this.currentDevice == null)
            {
                return null;
            }

            return this.CurrentDeviceAsHardwareDevice;
        }
    }
}
