/*
 * Supplies the Tencent engine's camera devices, reusing the base supplier's listing and selection
 * unchanged with the device type set to camera.
 */
using Tangle.App.Streaming.Tencent;
using Tangle.App.Utility;

namespace Tangle.App.DeviceManagement.Tencent
{
    public class TencentVideoDeviceSupplier : TencentDeviceSupplier, IVideoDeviceSupplier<HardwareDevice>
    {
        public TencentVideoDeviceSupplier(TencentEngineInstance tencentEngine, ITangleLogger logger) : base(tencentEngine, logger)
        {
            _deviceType = trtc.TXMediaDeviceType.TXMediaDeviceTypeCamera;
        }
    }
}
