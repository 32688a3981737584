using Tangle.Unity;
using UnityEngine;

namespace Tangle.Avatar.Normcore
{
	public partial class NormcoreAvatarState
	{
		private void OnPositionChanged(AvatarStateModel model, Vector3 value) => PositionChanged?.Invoke(this, value.AsFloat3());
		private void OnRotationChanged(AvatarStateModel model, Vector3 value) => RotationChanged?.Invoke(this, value.AsFloat3());
		private void OnGazeDirectionChanged(AvatarStateModel model, Vector2 value) => GazeDirectionChanged?.Invoke(this, value.AsFloat2());
		private void OnEyeOffsetChanged(AvatarStateModel model, Vector2 value) => EyeOffsetChanged?.Invoke(this, value.AsFloat2());
		private void OnEyeOpennessChanged(AvatarStateModel model, Vector2 value) => EyeOpennessChanged?.Invoke(this, value.AsFloat2());
		private void OnMouthOpennessChanged(AvatarStateModel model, float value) => MouthOpennessChanged?.Invoke(this, value);
		private void OnPresentChanged(AvatarStateModel model, bool value) => PresentChanged?.Invoke(this, value);
		private void OnReactionChanged(AvatarStateModel model, string value) => ReactionChanged?.Invoke(this, value);
		private void OnStatusChanged(AvatarStateModel model, string value) => StatusChanged?.Invoke(this, value);

		/// <summary>
		/// Raises the events of the lasting values with the bound model's current ones, for listeners
		/// that bound to this state while it was a placeholder and so missed them. The reaction is a
		/// one-off trigger with its own timed reset, so an old one is not replayed.
		/// </summary>
		internal void RaiseCurrentValues()
		{
			var model = AvatarStateModel;
			OnPositionChanged(model, model.position);
			OnRotationChanged(model, model.rotation);
			OnGazeDirectionChanged(model, model.gazeDirection);
			OnEyeOffsetChanged(model, model.eyeOffset);
			OnEyeOpennessChanged(model, model.eyeOpenness);
			OnMouthOpennessChanged(model, model.mouthOpenness);
			OnPresentChanged(model, model.present);
			OnStatusChanged(model, model.status);
		}
	}
}
