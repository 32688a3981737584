/*
 * Supplies the Tencent engine's speaker devices: the constructor sets the shared supplier's device
 * type to speaker, and setting by ID or resetting to default simply uses the base class logic.
 */
using Tangle.App.Streaming.Tencent;
using Tangle.App.Utility;

namespace Tangle.App.DeviceManagement.Tencent
{
    public class TencentAudioPlaybackDeviceSupplier : TencentDeviceSupplier, IAudioPlaybackDeviceSupplier<HardwareDevice>
    {
        public TencentAudioPlaybackDeviceSupplier(TencentEngineInstance tencentEngine, ITangleLogger logger) : base(tencentEngine, logger)
        {
            _deviceType = trtc.TXMediaDeviceType.TXMediaDeviceTypeSpeaker;
        }

        public override bool SetDeviceByID(string deviceID)
        {
            return base.SetDeviceByID(deviceID);
        }

        public override HardwareDevice SetDeviceToDefault()
        {
            return base.SetDeviceToDefault();
        }
    }
}
