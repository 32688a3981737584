/*
 * Adapts one realtime CursorStateModel to the ICursorState interface, converting between Unity
 * Vector3 and Float3 for position and passing visibility through unchanged. The constructor
 * subscribes to the model's change callbacks and re-raises them as PositionChanged and
 * IsVisibleChanged with this wrapper as sender; Dispose removes those subscriptions.
 */
using Tangle.Unity;
using TangleDarkRiftCommon;
using Tangle.CommonRealtime;
using UnityEngine;

namespace Tangle.App.Unity.Normcore
{
    public class NormcoreCursorState : ICursorState, System.IDisposable
    {
        protected CursorStateModel CursorStateModel;

        public event System.Action<ICursorState, bool> IsVisibleChanged;
        public event System.Action<ICursorState, Float3> PositionChanged;

        public TangleUserId TangleUserId => (TangleUserId) this.CursorStateModel.userID;
        /// <summary>
        /// The session id is the decimal text of the user id, so user 42 yields session "42".
        /// </summary>
        public TangleSessionId TangleSessionId => (TangleSessionId) TangleUserId.ToString();
        public Float3 Position
        {
            get => this.CursorStateModel.position.AsFloat3();
            set => this.CursorStateModel.position = value.AsVector3();
        }
        public bool IsVisible
        {
            get => this.CursorStateModel.visibility;
            set => this.CursorStateModel.visibility = value;
        }

        /// <summary>
        /// Subscribing here means remote and local model updates both reach listeners of this
        /// wrapper.
        /// </summary>
        public NormcoreCursorState(CursorStateModel model)
        {
            this.CursorStateModel = model;
            this.CursorStateModel.positionDidChange += this.OnPositionChanged;
            this.CursorStateModel.visibilityDidChange += this.OnVisibilityChanged;
        }

        public void Dispose()
        {
            this.CursorStateModel.positionDidChange -= this.OnPositionChanged;
            this.CursorStateModel.visibilityDidChange -= this.OnVisibilityChanged;
        }

        private void OnPositionChanged(CursorStateModel model, Vector3 position)
        {
            PositionChanged?.Invoke(this, position.AsFloat3());
        }

        private void OnVisibilityChanged(CursorStateModel model, bool visible)
        {
            IsVisibleChanged?.Invoke(this, visible);
        }
    }
}
