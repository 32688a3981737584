/*
 * Wraps the Tencent device manager for one kind of media device, turns its device records into
 * HardwareDevice values and selects the active device. Subclasses choose the kind by writing
 * _deviceType in their constructors, and every query and selection passes that type to the
 * manager. Selecting by name and selecting the default both list the devices first and then go
 * through SetDeviceByID, so its checks apply to them too. When there is no device manager, every
 * call returns an empty array, false or null instead of throwing.
 */
using System;
using Tangle.App.Streaming.Tencent;
using Tangle.App.Utility;

namespace Tangle.App.DeviceManagement.Tencent
{
    public abstract class TencentDeviceSupplier
    {
        protected TencentEngineInstance _tencentEngine;
        protected trtc.ITXDeviceManager _deviceManager;
        /// <summary>
        /// Subclass constructors overwrite this after the base constructor has run, so the initial
        /// value only lasts during construction.
        /// </summary>
        protected trtc.TXMediaDeviceType _deviceType = (trtc.TXMediaDeviceType) (-1);
        protected ITangleLogger _logger;

        public TencentDeviceSupplier(TencentEngineInstance tencentEngine, ITangleLogger logger)
        {
            _logger = logger;
            _tencentEngine = tencentEngine;
            _deviceManager = tencentEngine.TRTCCloud.getDeviceManager();
        }

        public HardwareDevice[] GetAvailableDevices()
        {
            if (_deviceManager == null) return Array.Empty<HardwareDevice>();

            return HardwareDevicesFromDeviceInfos(_deviceManager.GetDevicesList(_deviceType));
        }

        protected void CheckDeviceString(string deviceString)
        {
            if (String.IsNullOrEmpty(deviceString))
            {
                throw new ArgumentException("TencentVideoDeviceSupplier Invalid (empty string) deviceID");
            }
        }

        public virtual bool SetDeviceByID(string deviceID)
        {
            if (_deviceManager == null) return false;
            CheckDeviceString(deviceID);
            // Empty or null IDs throw ArgumentException before the manager is called. The manager
            // signals success with a return code of zero, and any other code becomes false.
            bool result = (_deviceManager.SetCurrentDevice(_deviceType, deviceID) == 0);
            return result;
        }

        public bool SetDeviceByName(string targetName)
        {
            if (String.IsNullOrEmpty(targetName))
            {
                throw new ArgumentException("TencentDeviceSupplier Invalid (empty string) device name");
            }
            
            HardwareDevice[] availableDevices = GetAvailableDevices();
            if (availableDevices.Length == 0)
                return false;
            // Returns on the first exact, case-sensitive name match, so when two devices share a
            // name the earlier one in the list wins. No match gives false.
            foreach (HardwareDevice device in availableDevices)
            {
                if (device.DeviceName == targetName)
                {
                    return SetDeviceByID(device.DeviceId);
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the manager's order, which SetDeviceToDefault relies on when it takes the first
        /// entry.
        /// </summary>
        public static HardwareDevice[] HardwareDevicesFromDeviceInfos(trtc.ITXDeviceInfo[] deviceInfos)
        {
            HardwareDevice[] devices = new HardwareDevice[deviceInfos.Length];
            for (int i = 0; i < deviceInfos.Length; i++)
            {
                devices[i] = HardwareDeviceFromDeviceInfo(deviceInfos[i]);
            }

            return devices;
        }

        public static HardwareDevice HardwareDeviceFromDeviceInfo(trtc.ITXDeviceInfo deviceInfo)
        {
            return new HardwareDevice(deviceInfo.DevicePID, deviceInfo.DeviceName);
        }

        public HardwareDevice GetCurrentDevice()
        {
            if (_deviceManager == null) return null;

            trtc.ITXDeviceInfo device = _deviceManager.GetCurrentDevice(_deviceType);
            if (device == null)
            {
                return null;
            }

            return HardwareDeviceFromDeviceInfo(device);
        }

        public virtual HardwareDevice SetDeviceToDefault()
        {
            if (_deviceManager == null) return null;

            
            HardwareDevice[] availableDevices = GetAvailableDevices();
            if (availableDevices.Length == 0)
            {
                return null;
            }
            
            // The default is the first listed device. It is returned only if selecting it
            // succeeds; otherwise the result is null.
            if (SetDeviceByID(availableDevices[0].DeviceId))
            {
                return availableDevices[0];
            }
            return null;
        }
    }
}
