/*
 * Defines two JSON-serializable models, a browser panel and a whiteboard, that hold shared state
 * and raise change events carrying the old and new value. Each model has a static factory that
 * wraps a new model in a Bit tagged with a server id and the model's type string. Property setters
 * return early on an equal value, so an event only follows a real change. The whiteboard keeps its
 * own stroke list and changes it through a replacing setter or through add, remove and clear, each
 * handing handlers the previous list and the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Newtonsoft.Json;
using OneOf;

namespace Tangle
{
    #region BrowserBit

    /// <summary>
    /// Opt-in serialization writes and reads only members marked JsonProperty, so the events and
    /// backing fields stay out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BrowserBitModel : IBitModel
    {
        public const string BitType = "browser";
        public event Action<BrowserBitModel, Float2, Float2> DimensionsChanged;
        public event Action<BrowserBitModel, Float3, Float3> PositionChanged;
        public event Action<BrowserBitModel, string, string> UrlChanged;

        /// <summary>
        /// Position and dimensions fall back to default(Float3) and default(Float2) when omitted.
        /// </summary>
        public static Bit<BrowserBitModel> CreateProtoBrowserBit(uint serverId, string url, Float3 position = default, Float2 dimensions = default)
            => new Bit<BrowserBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new BrowserBitModel(url, position, dimensions)
            };

        private Float2 _dimensions;
        private Float3 _position;
        private string _url;

        public BrowserBitModel(string url, Float3 position, Float2 dimensions)
        {
            _url = url;
            _position = position;
            _dimensions = dimensions;
        }

        [JsonProperty("dimensions")]
        public Float2 Dimensions
        {
            get => _dimensions; set
            {
                // The early return means handlers never see an event where old and new are equal.
                if (_dimensions == value) return;
                var oldValue = _dimensions;
                _dimensions = value;
                DimensionsChanged?.Invoke(this, oldValue, _dimensions);
            }
        }

        [JsonProperty("position")]
        public Float3 Position
        {
            get => _position; set
            {
                if (_position == value) return;
                var oldValue = _position;
                _position = value;
                PositionChanged?.Invoke(this, oldValue, _position);
            }
        }

        [JsonProperty("url")]
        public string Url
        {
            get => _url; set
            {
                // String comparison is by value, so assigning equal text, or null over null,
                // raises nothing.
                if (_url == value) return;
                var oldValue = _url;
                _url = value;
                UrlChanged?.Invoke(this, oldValue, _url);
            }
        }
    }

    #endregion

    #region WhiteboardBit

    [JsonObject(MemberSerialization.OptIn)]
    public class WhiteboardBitModel : IBitModel
    {
        public const string BitType = "whiteboard";
        public event Action<WhiteboardBitModel, Float3, Float3> PositionChanged;
        public event Action<WhiteboardBitModel, List<BrushStroke>, List<BrushStroke>> StrokesChanged;

        private Float3 _position;
        private List<BrushStroke> _strokes;

        public static Bit<WhiteboardBitModel> CreateProtoWhiteboardBit(uint serverId, Float3 position, List<BrushStroke> strokes)
            => new Bit<WhiteboardBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new WhiteboardBitModel(position, strokes)
            };

        public WhiteboardBitModel(Float3 position, List<BrushStroke> strokes = null)
        {
            _position = position;
            // Copying keeps later changes to the caller's list from reaching the model, and a null
            // argument yields an empty list.
            _strokes = strokes == null ? new List<BrushStroke>() : new List<BrushStroke>(strokes);
        }

        [JsonProperty("position")]
        public Float3 Position
        {
            get => _position;
            set
            {
                if (_position == value) return;
                var oldValue = _position;
                _position = value;
                PositionChanged?.Invoke(this, oldValue, _position);
            }
        }

        // Replaced rather than populated in place, so a remote change reaches the setter instead of
        // being appended to the current list.
        [JsonProperty("strokes", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<BrushStroke> Strokes
        {
            get => _strokes;
            set
            {
                // The count check is a cheap exit before comparing elements; BrushStroke uses
                // default struct equality, so two strokes match only when their fields match and
                // their points lists are the same instance.
                if (_strokes.Count == value.Count && Enumerable.SequenceEqual(_strokes, value)) return;
                var oldValue = _strokes;
                // A fresh list is built so the model never shares the caller's list, and oldValue
                // stays the untouched previous list for handlers.
                _strokes = new List<BrushStroke>();
                foreach (var val in value)
                {
                    _strokes.Add(val);
                }

                StrokesChanged?.Invoke(this, oldValue, _strokes);
            }
        }

        public void AddStrokes(IEnumerable<BrushStroke> strokes)
        {
            // Materializing once lets the input be checked for emptiness and then added without
            // enumerating it twice; an empty input raises no event.
            var strokesArr = strokes.ToArray();
            if (!strokesArr.Any()) return;

            // The snapshot is needed because _strokes is mutated in place, and handlers get that
            // same live list as the new value.
            var oldStrokes = new List<BrushStroke>(_strokes);
            _strokes.AddRange(strokesArr);
            StrokesChanged?.Invoke(this, oldStrokes, _strokes);
        }

        public void RemoveStrokes(IEnumerable<BrushStroke> strokes)
        {
            var strokesToRemove = strokes.ToArray();
            if (!strokesToRemove.Any()) return;

            var oldStrokes = new List<BrushStroke>(_strokes);
            // Every stroke equal to any requested one is removed, duplicates included; the event
            // still fires when the input is non-empty but nothing matched.
            _strokes.RemoveAll(testStroke => strokesToRemove.Contains(testStroke));
            StrokesChanged?.Invoke(this, oldStrokes, _strokes);
        }

        public void ClearStrokes()
        {
            if (_strokes.Count == 0) return;

            // Snapshot taken before Clear, since the cleared list is the same object handlers
            // receive as the new value.
            var oldStrokes = new List<BrushStroke>(_strokes.ToArray());
            _strokes.Clear();
            StrokesChanged?.Invoke(this, oldStrokes, _strokes);
        }

        public struct BrushPoint
        {
            public Float3 position;
            public Float4 quaternion;

            public BrushPoint(Float3 position, Float4 quaternion)
            {
                this.position = position;
                this.quaternion = quaternion;
            }
        }

        public struct BrushStroke
        {
            public float width;
            public Float4 color;
            public List<BrushPoint> points;

            /// <summary>
            /// The points are copied into a new list, so the stroke does not share the caller's
            /// list.
            /// </summary>
            public BrushStroke(float width, Float4 color, List<BrushPoint> points)
            {
                this.width = width;
                this.color = color;
                this.points = new List<BrushPoint>();
                foreach (var point in points)
                {
                    this.points.Add(point);
                }
            }
        }
    }

    #endregion
}
