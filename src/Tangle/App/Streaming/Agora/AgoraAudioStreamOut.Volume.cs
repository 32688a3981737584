using JalroLix.Core.Unity;

namespace Tangle.App.Streaming.Agora
{
	public partial class AgoraAudioStreamOut
	{
		/// <summary>
		/// The level is cached so GetDetectedVolume can be polled between reports.
		/// </summary>
		private void OnDetectedVolumeChanged(float detectedVolume)
		{
			_detectedVolume = detectedVolume;
			DetectedVolumeChanged?.SafeInvoke(detectedVolume, _logger.Exception);
		}
	}
}
