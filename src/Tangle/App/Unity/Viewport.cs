/*
 * Drives an orthographic camera as a 2D viewport over world bounds. Viewport keeps two views:
 * CurrentView, read from and written to the camera, and TargetView, which LateUpdate eases the
 * camera toward with a spring damper whenever SmoothTime is positive. Every write to either view
 * goes through ConstrainWithinViewportBounds, which needs the IWorldBounds given to Construct.
 * Each navigation method either edits the target for an eased move, or writes the camera at once
 * and then calls Freeze so the next LateUpdate holds still. Pan and the zoom helpers borrow the
 * camera through ViewChangeScope to convert between screen and world points for a view that is not
 * being shown.
 */
using System;
using UnityEngine;

namespace Tangle.App.Unity
{
    /// <summary>
    ///   <para>Describes a temporary change to a viewports view. The change reverts when the object is disposed.</para>
    /// </summary>
    public readonly struct ViewChangeScope : IDisposable
    {
        private readonly Viewport _viewport;
        private readonly Tangle.App.Viewports.View _originalView;
        
        /// <summary>
        ///   <para>Initializes a new instance of ViewChangeScope, replacing the view of the provided viewport.</para>
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="view">A view for the viewport.</param>
        public ViewChangeScope(Viewport viewport, Tangle.App.Viewports.View view)
        {
            this._viewport = viewport;
            // The view is read from the camera before it is replaced, so Dispose can put it back;
            // use the scope in a using block so the restore always runs.
            this._originalView = viewport.CurrentView;
            this._viewport.CurrentView = view;
        }

        public void Dispose()
        {
            // Restoring goes through the CurrentView setter, so the old view is constrained again
            // on the way back.
            _viewport.CurrentView = _originalView;
        }
    }

    /// <summary>
    ///   <para>Utility methods for converting cameras and rects into Viewport.Rect, and vice-versa.</para>
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        ///   <para>Get the camera's view bounds in world units.</para>
        /// </summary>
        public static Tangle.App.Viewports.View GetView(this Camera camera)
        {
			// An orthographic size is half the visible height; for example a size of 5 and an
			// aspect of 1.6 give a 10 by 16 world-unit view.
			var height = camera.orthographicSize * 2;
			var width = height * camera.aspect;
			var center = camera.transform.position;
			var size = new Vector2(width, height);
   			return new Tangle.App.Viewports.View(center, size);
        }

        /// <summary>
        ///   <para>Set a camera to the provided view.</para>
        /// </summary>
        public static void SetView(this Camera camera, Tangle.App.Viewports.View view)
        {
            // When the view's Aspect is below the camera's, the height shrinks by their ratio. For
            // example Height 10, Aspect 1 and a camera aspect of 2 give a height of 5 and an
            // orthographic size of 2.5; with equal or larger view Aspect the height is kept.
            var height = view.Height * Mathf.Min(1, view.Aspect / camera.aspect);
            camera.orthographicSize = height / 2;
            camera.transform.position = view.Center;
        }

		/// <summary>
		///   <para>Transitions one view into another, based on the spring-damper equation.</para>
		/// </summary>
		public static Tangle.App.Viewports.View SmoothDamp(this Tangle.App.Viewports.View from, Tangle.App.Viewports.View to, ref Vector4 velocity, float smoothTime, float maxSpeed = Mathf.Infinity)
		{
			// The one Vector4 velocity carries the center's velocity in x and y and the size's in
			// z and w; callers must pass the same vector every frame for the damping to stay
			// continuous.
			var center = velocity;
			var size = new Vector2(velocity.z, velocity.w);

			var fromCenter = from.Center;
			var toCenter = to.Center;
			Vector2 vCenter = center;
			Vector2 vSize = size;
			var resultCenter = Vector2.SmoothDamp(fromCenter, toCenter, ref vCenter, smoothTime, maxSpeed);
			var resultSize = Vector2.SmoothDamp(from.Size, to.Size, ref vSize, smoothTime, maxSpeed);
			var resultVelocity = new Vector4(vCenter.x, vCenter.y, vSize.x, vSize.y);

			velocity = resultVelocity;
			return new Tangle.App.Viewports.View(resultCenter, resultSize);
		}
    }

    public class Viewport : MonoBehaviour
    {
        [SerializeField]
        private Camera camera;

        [SerializeField]
        private float minSize = 100;

        /// <summary>
        /// The view LateUpdate eases the camera toward; it is always stored already constrained.
        /// </summary>
        private Tangle.App.Viewports.View _targetView;

        public float SmoothTime { get; set; } = 0.1f;

        public Tangle.App.Viewports.View MinView(Vector2 center) => new Tangle.App.Viewports.View(center, minSize);

        
		public Tangle.App.Viewports.View MaxView() => new Tangle.App.Viewports.View(_worldBounds.Position, _worldBounds.Size);

		public Action ViewportChanged;

        /// <summary>
        /// Damping velocity carried between LateUpdate frames; see SmoothDamp for its layout.
        /// </summary>
        private Vector4 _viewVelocity;
        private IWorldBounds _worldBounds;

		public Camera Camera
        {
            get
            {
                // The camera is found lazily on the same GameObject when none is assigned, and an
                // error is logged if there is none.
                if (camera == null && !TryGetComponent(out camera))
                    Debug.LogError("No camera component found", this);

                return camera;
            }
        }

        public Tangle.App.Viewports.View CurrentView
        {
            get => Camera.GetView();
            set
            {
                var constrainedView = value;
                // Constraining before the camera is set means a view outside the world bounds or
                // below the minimum size is never shown as given.
                constrainedView = ConstrainWithinViewportBounds(constrainedView);
				Camera.SetView(constrainedView);
			}
		}

		public Tangle.App.Viewports.View TargetView
        {
            get => _targetView;
            set
            {
                var constrainedView = value;
                constrainedView = ConstrainWithinViewportBounds(constrainedView);
				_targetView = constrainedView;
			}
		}

        public Vector2 Resolution => new Vector2(Camera.pixelWidth, Camera.pixelHeight);

		[Zenject.Inject]
		public void Construct(IWorldBounds worldBounds)
        {
            _worldBounds = worldBounds;
		}

        private void Start()
        {
            // Starting the target at the camera's own view keeps the first LateUpdate from moving
            // the camera toward an empty view.
            TargetView = CurrentView;
        }

        private void LateUpdate()
        {
			// A SmoothTime of zero or less snaps straight to the target; the last value set by any
			// navigation method stays in force for later frames.
			if (SmoothTime <= 0)
				CurrentView = TargetView;
			else
				CurrentView = CurrentView.SmoothDamp(TargetView, ref _viewVelocity, SmoothTime);

            
            // Invoke ViewportChanged events based on reasonable criterias
            if (Math.Abs(CurrentView.Size.x - TargetView.Size.x) > 0.1f || Math.Abs(CurrentView.Size.y - TargetView.Size.y) > 0.1f || Math.Abs(CurrentView.Center.x - TargetView.Center.x) > 0.1f || Math.Abs(CurrentView.Center.y - TargetView.Center.y) > 0.1f)
            {
                // Fires on each frame the camera is still more than 0.1 world units from the
                // target in center or size, and stops once it settles within that.
                ViewportChanged?.Invoke();
            }
		}

        private void OnDrawGizmos()
        {
            // Checks the serialized field rather than the Camera property, so no lookup or error
            // log happens while drawing gizmos.
            if (camera == null) return;

            var current = CurrentView;
            var target = TargetView;

            Gizmos.color = Color.white;
            Gizmos.DrawWireCube(current.Center, current.Size);

            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(target.Center, target.Size);

            var min = MinView(CurrentView.Center);
            var max = MaxView();
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(min.Center, min.Size);
            Gizmos.DrawWireCube(max.Center, max.Size);

            // Cyan shows where the current view would sit when placed inside the world bounds,
            // drawn only when that differs by more than 0.01.
            var constrainedView = CurrentView.Inside(max);
            if (!constrainedView.Approximately(CurrentView, 0.01f))
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireCube(constrainedView.Center, constrainedView.Size);
            }
        }

        public void Center(Vector2 center, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            // With a positive smooth time only the target moves and LateUpdate animates toward it;
            // otherwise the camera moves now and Freeze drops any easing still under way.
            if (smoothTime > 0)
                TargetView = TargetView.WithCenter(center);
            else
            {
                CurrentView = CurrentView.WithCenter(center);
                Freeze();
            }
        }
        public void Move(Vector2 offset, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = TargetView.WithOffset(offset);
            else
            {
                CurrentView = CurrentView.WithOffset(offset);
                Freeze();
            }
        }

        public void Size(float size, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = TargetView.WithSize(size);
            else
            {
                CurrentView = CurrentView.WithSize(size);
                Freeze();
            }
        }

        public void Zoom(float delta, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = TargetView.WithZoom(delta);
            else
            {
                CurrentView = CurrentView.WithZoom(delta);
                Freeze();
            }
        }

        public void Focus(Tangle.App.Viewports.View view, float padding = 0, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            var scale = 1f;
            // The camera is set to the requested view only to measure what it ends up showing
            // after constraining; the scope restores the previous view afterwards.
            using (new ViewChangeScope(this, view))
            {
                var cameraHeight = (Camera.orthographicSize * 2f);
                var cameraWidth = (cameraHeight * Camera.aspect);

                // The scale grows when the requested view is wider or taller than what the camera
                // shows; for example a width of 20 against a shown width of 16 gives 1.25, and it
                // never drops below 1.
                scale = Mathf.Max(scale, view.Width / cameraWidth);
                scale = Mathf.Max(scale, view.Height / cameraHeight);
            }
            view = view.WithScale(scale);

            if (smoothTime > 0)
                TargetView = view.WithZoom(-padding);
            else
            {
                // A negative zoom by the padding leaves room around the focused view.
                CurrentView = view.WithZoom(-padding);
                Freeze();
            }
        }

        public Tangle.App.Viewports.View Pan(Tangle.App.Viewports.View view, Vector2 screenPoint, Vector2 delta)
        {
            Vector3 screenOffset;
            using (new ViewChangeScope(this, view))
            {
                // Both screen points are converted with the camera showing the given view; their
                // world difference is how far the view must move so the content follows the drag.
                // For example with 0.1 world units per pixel, a drag of 10 pixels right gives an
                // offset of one unit left.
                var worldPoint1 = Camera.ScreenToWorldPoint(screenPoint - delta);
                var worldPoint2 = Camera.ScreenToWorldPoint(screenPoint);
                screenOffset = (worldPoint1 - worldPoint2);
            }
            // Raised even when only a target view is computed and the camera has not moved yet.
            ViewportChanged?.Invoke();

            return view.WithOffset(screenOffset);
        }

        public void Pan(Vector2 screenPoint, Vector2 delta, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = Pan(TargetView, screenPoint, delta);
            else
            {
                CurrentView = Pan(CurrentView, screenPoint, delta);
                Freeze();
            }
        }

        public Tangle.App.Viewports.View ZoomToScreen(Tangle.App.Viewports.View view, Vector2 screenPoint, float delta)
        {
            Vector2 offset;
            using (new ViewChangeScope(this, view))
            {
                // The world point under the screen point is taken before and after zooming, and
                // the view is then shifted back by their difference so that point stays under the
                // cursor.
                var worldPoint1 = Camera.ScreenToWorldPoint(screenPoint);
                CurrentView = CurrentView.WithZoom(delta);
                var worldPoint2 = Camera.ScreenToWorldPoint(screenPoint);
                offset = worldPoint2 - worldPoint1;
            }
            ViewportChanged?.Invoke();

            return view
                .WithZoom(delta)
                .WithOffset(-offset);
        }

        public void ZoomToScreen(Vector2 screenPoint, float delta, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = ZoomToScreen(TargetView, screenPoint, delta);
            else
            {
                CurrentView = ZoomToScreen(CurrentView, screenPoint, delta);
                Freeze();
            }
        }
        public Tangle.App.Viewports.View ZoomToWorld(Tangle.App.Viewports.View view, Vector2 worldPoint, float delta)
        {
            Vector2 offset;
            using (new ViewChangeScope(this, view))
            {
                // The world point's screen position is taken before zooming; after zooming, the
                // world point at that same screen position is compared with the original to find
                // how far it drifted.
                var screenPoint1 = Camera.WorldToScreenPoint(worldPoint);

                CurrentView = view.WithZoom(delta);
                var screenPoint2 = Camera.ScreenToWorldPoint(screenPoint1);
                offset = (Vector2)screenPoint2 - worldPoint;
            }
            ViewportChanged?.Invoke();

            return view
                .WithZoom(delta)
                .WithOffset(-offset);
        }


        public void ZoomToWorld(Vector2 worldPoint, float delta, float smoothTime = 0)
        {
            SmoothTime = smoothTime;

            if (smoothTime > 0)
                TargetView = ZoomToWorld(TargetView, worldPoint, delta);
            else
            {
                CurrentView = ZoomToWorld(CurrentView, worldPoint, delta);
                Freeze();
            }
        }

        /// <summary>
        /// Makes the current view the target, stopping any easing in progress.
        /// </summary>
        public void Freeze()
        {
            TargetView = CurrentView;
        }

        public Tangle.App.Viewports.View ConstrainWithinViewportBounds(Tangle.App.Viewports.View view)
        {
            Tangle.App.Viewports.View constrainedView = view;

            // The minimum view is centered on the requested view's center, not on the center after
            // the bounds step, and it is applied last.
            constrainedView = constrainedView.Inside(MaxView());
            constrainedView = constrainedView.Outside(MinView(view.Center));

            return constrainedView;
        }
    }
}
