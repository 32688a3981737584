/*
 * Exposes an AvatarStateModel through the IAvatarState interface. Bind attaches to one model at a
 * time and subscribes this object's handlers to each of the model's nine change events. Unbind
 * detaches those handlers, and Dispose calls Unbind. The read-only properties read the bound model
 * directly and fall back to defaults when no model has been bound.
 */
using System;
using Tangle.Unity;

namespace Tangle.Avatar.Normcore
{
	public partial class NormcoreAvatarState : IAvatarState, IDisposable
	{
		public event Action<IAvatarState, Tangle.Float3> PositionChanged;
		public event Action<IAvatarState, Tangle.Float3> RotationChanged;
		public event Action<IAvatarState, Tangle.Float2> GazeDirectionChanged;
		public event Action<IAvatarState, Tangle.Float2> EyeOffsetChanged;
		public event Action<IAvatarState, Tangle.Float2> EyeOpennessChanged;
		public event Action<IAvatarState, float> MouthOpennessChanged;
		public event Action<IAvatarState, bool> PresentChanged;
		public event Action<IAvatarState, string> ReactionChanged;
		public event Action<IAvatarState, string> StatusChanged;

		public NormcoreAvatarState(Tangle.ITangleLogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Null until Bind is first called; every property below reads it through ?. so reads
		/// before binding return defaults instead of throwing.
		/// </summary>
		protected AvatarStateModel AvatarStateModel;
		private readonly ITangleLogger _logger;

		public void Dispose()
		{
			Unbind();
		}

		public void Bind(AvatarStateModel model)
		{
			// Detaching first means rebinding, even to the same model, never leaves handlers on
			// the previous model or subscribed twice.
			Unbind();

			AvatarStateModel = model;

			AvatarStateModel.positionDidChange += OnPositionChanged;
			AvatarStateModel.rotationDidChange += OnRotationChanged;
			AvatarStateModel.gazeDirectionDidChange += OnGazeDirectionChanged;
			AvatarStateModel.eyeOffsetDidChange += OnEyeOffsetChanged;
			AvatarStateModel.eyeOpennessDidChange += OnEyeOpennessChanged;
			AvatarStateModel.mouthOpennessDidChange += OnMouthOpennessChanged;
			AvatarStateModel.presentDidChange += OnPresentChanged;
			AvatarStateModel.reactionDidChange += OnReactionChanged;
			AvatarStateModel.statusDidChange += OnStatusChanged;
		}

		public void Unbind()
		{
			// The field is not cleared after detaching, so after Unbind the properties keep
			// reading the last bound model.
			if (AvatarStateModel == null)
				return;

			AvatarStateModel.positionDidChange -= OnPositionChanged;
			AvatarStateModel.rotationDidChange -= OnRotationChanged;
			AvatarStateModel.gazeDirectionDidChange -= OnGazeDirectionChanged;
			AvatarStateModel.eyeOffsetDidChange -= OnEyeOffsetChanged;
			AvatarStateModel.eyeOpennessDidChange -= OnEyeOpennessChanged;
			AvatarStateModel.mouthOpennessDidChange -= OnMouthOpennessChanged;
			AvatarStateModel.presentDidChange -= OnPresentChanged;
			AvatarStateModel.reactionDidChange -= OnReactionChanged;
			AvatarStateModel.statusDidChange -= OnStatusChanged;
		}

		/// <summary>
		/// The ?? fallback gives a default-constructed Float3 when no model is bound; the other
		/// vector properties follow the same pattern.
		/// </summary>
		public Float3 Position => AvatarStateModel?.position.AsFloat3() ?? new();
		public Float3 Rotation => AvatarStateModel?.rotation.AsFloat3() ?? new();
		public Float2 GazeDirection => AvatarStateModel?.gazeDirection.AsFloat2() ?? new();
		public Float2 EyeOffset => AvatarStateModel?.eyeOffset.AsFloat2() ?? new();
		public Float2 EyeOpenness => AvatarStateModel?.eyeOpenness.AsFloat2() ?? new();
		public float MouthOpenness => AvatarStateModel?.mouthOpenness ?? 0.0f;

		public bool Present => AvatarStateModel?.present ?? false;
		/// <summary>
		/// Unlike the value-typed properties above, Reaction and Status have no fallback and return
		/// null when no model is bound.
		/// </summary>
		public string Reaction => AvatarStateModel?.reaction;
		public string Status => AvatarStateModel?.status;
	}
}
