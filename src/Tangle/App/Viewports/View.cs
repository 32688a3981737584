/*
 * An immutable axis-aligned rectangle, stored as a center and a full size, that serves as a 2D
 * viewport. Bounds and aspect are derived from those two vectors. Every modifier returns a new
 * value and leaves the original unchanged. Inside clamps one view into another, Outside takes the
 * enclosing box of two views, and Lerp blends two views component by component.
 */
using System;
using UnityEngine;


namespace Tangle.App.Viewports {
	[Serializable]
	public readonly struct View : IEquatable<View> {
		public readonly Vector2 Center;
		public readonly Vector2 Size;


		public float Aspect { get => this.Size.x / this.Size.y; }
		public float Width { get => this.Size.x; }
		public float Height { get => this.Size.y; }
		/// <summary>
		/// The size is halved, so a view centered at (0,0) with size (4,2) spans from (-2,-1) to
		/// (2,1).
		/// </summary>
		public Vector2 Min { get => this.Center - this.Size / 2; }
		public Vector2 Max { get => this.Center + this.Size / 2; }

		// Initialiser

		public View(Vector2 center, Vector2 size) {
			this.Center = center;
			this.Size = size;
		}

		public View(Vector2 center, float size) {
			this.Center = center;
			this.Size = new Vector2(size, size);
		}

		public View(float x, float y, float w, float h) {
			this.Center = new Vector2(x, y);
			this.Size = new Vector2(w, h);
		}

		public View(float x, float y, float s) {
			this.Center = new Vector2(x, y);
			this.Size = new Vector2(s, s);
		}


		// Equatable

		public bool Equals(View other) => this.Center.Equals(other.Center) && this.Size.Equals(other.Size);
		public override bool Equals(object obj) => obj is View view && this.Equals(view);

		/// <summary>
		/// The comparison is strict, so a component that differs by exactly epsilon counts as
		/// unequal.
		/// </summary>
		public bool Approximately(View other, float epsilon = 0.00001f) => Math.Abs(this.Center.x - other.Center.x) < epsilon
		                                                                   && Math.Abs(this.Center.y - other.Center.y) < epsilon
		                                                                   && Math.Abs(this.Size.x - other.Size.x) < epsilon
		                                                                   && Math.Abs(this.Size.y - other.Size.y) < epsilon;


		// Fluent API

		public View WithCenter(Vector2 center) => new View(center, this.Size);
		public View WithOffset(Vector2 offset) => new View(this.Center + offset, this.Size);
		public View WithSize(Vector2 size) => new View(this.Center, size);
		public View WithSize(float width, float height) => new View(this.Center, new Vector2(width, height));
		public View WithSize(float size) => new View(this.Center, size);
		public View WithScale(float scale) => new View(this.Center, this.Size * new Vector2(scale, scale));
		public View WithWidth(float width) => new View(this.Center, new Vector2(width, this.Size.y));
		public View WithHeight(float height) => new View(this.Center, new Vector2(this.Size.x, height));

		public View WithZoom(float delta) {
			// A positive delta shrinks the view and a negative delta grows it, by matching
			// factors. A delta of 1 halves the size and a delta of -1 doubles it.
			var size = delta < 0 ? this.Size * (1 - delta) : this.Size / (1 + delta);
			return new View(this.Center, size);
		}

		public View Inside(View other) {
			var view = this;
			var def = other;

			// offset view minimum and maximum in case it falls outside the def view
			var off_x = Math.Min(view.Min.x - def.Min.x, 0f) + Math.Max(view.Max.x - def.Max.x, 0);
			var off_y = Math.Min(view.Min.y - def.Min.y, 0f) + Math.Max(view.Max.y - def.Max.y, 0);
			var off = new Vector2(off_x, off_y);
			view = view.WithOffset(-off);

			// limit view minimum and maximum to the bounds of the definition rectangle
			var min = Vector2.Max(view.Min, def.Min);
			var max = Vector2.Min(view.Max, def.Max);
			// WithSize keeps the shifted center rather than the midpoint of min and max. The
			// resized view can therefore still stick out of the bounds.
			view = view.WithSize(max - min);

			// offset once more
			off_x = Math.Min(view.Min.x - def.Min.x, 0f) + Math.Max(view.Max.x - def.Max.x, 0);
			off_y = Math.Min(view.Min.y - def.Min.y, 0f) + Math.Max(view.Max.y - def.Max.y, 0);
			off = new Vector2(off_x, off_y);
			view = view.WithOffset(-off);

			return view;
		}

		public View Outside(View other) {
			var min = Vector2.Min(this.Min, other.Min);
			var max = Vector2.Max(this.Max, other.Max);
			return new View((min + max) / 2, max - min);
		}


		/// <summary>
		/// t is not clamped, so values outside 0..1 extrapolate beyond a and b.
		/// </summary>
		public static View Lerp(View a, View b, float t) => new View(a.Center + (b.Center - a.Center) * t,
		                                                             a.Size + (b.Size - a.Size) * t);

		public static bool operator ==(View lhs, View rhs) => lhs.Center == rhs.Center && lhs.Size == rhs.Size;
		public static bool operator !=(View lhs, View rhs) => !(lhs == rhs);

		public override string ToString() => $"(x: {this.Center.x:n3}, y: {this.Center.y:n3}, w: {this.Width:n3}, h: {this.Height:n3})";

		public override int GetHashCode() {
			unchecked {
				return this.Center.GetHashCode() * 397 ^ this.Size.GetHashCode();
			}
		}
	}
}
