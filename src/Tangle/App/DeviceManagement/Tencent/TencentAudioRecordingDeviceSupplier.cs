/*
 * Supplies the Tencent engine's microphone devices: the constructor sets the shared supplier's
 * device type to mic, and setting by ID or resetting to default simply uses the base class logic.
 */
using Tangle.App.Streaming.Tencent;
using Tangle.App.Utility;

namespace Tangle.App.DeviceManagement.Tencent
{
    public class TencentAudioRecordingDeviceSupplier : TencentDeviceSupplier, IAudioRecordingDeviceSupplier<HardwareDevice>
    {
        public TencentAudioRecordingDeviceSupplier(TencentEngineInstance tencentEngine, ITangleLogger logger) : base(tencentEngine, logger)
        {
            _deviceType = trtc.TXMediaDeviceType.TXMediaDeviceTypeMic;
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
