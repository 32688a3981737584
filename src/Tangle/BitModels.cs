/*
 * Defines the data payload for each kind of bit and the one setter helper that all their
 * properties share. Each CreateProto*Bit factory builds a Bit<T>. The factory takes the type
 * string from the model's BitType constant and fills the data straight into backing fields. After
 * that, every property assignment goes through BitModelField.Set or a hand-written equivalent,
 * whether it comes from code or from JSON; that setter compares, writes and then raises the
 * property's event. Countdown and stacky bits have no typed fields at all.
 */
using System;
using System.Collections.Generic;
using JalroLix.AbsurdServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tangle.Interfaces;

namespace Tangle
{
    /// <summary>
    /// The payload type of a bit. Cached bits are updated in place (JSON populate), so the models'
    /// setters raise their *Changed events, with old then new value, only when a value differs.
    /// </summary>
    public interface IBitModel
    {
    }

    /// <summary>
    /// Every model's setters use this one compare, assign and notify sequence.
    /// </summary>
    internal static class BitModelField
    {
        /// <summary>
        /// The field is passed by ref so the assignment lands in the model's own backing field, and
        /// changed is null when nobody has subscribed.
        /// </summary>
        public static void Set<TModel, T>(TModel model, ref T field, T value, Action<TModel, T, T> changed)
        {
            // Uses EqualityComparer<T>.Default, so strings compare by value and structs by their
            // Equals; an equal value leaves the field alone and raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            var oldValue = field;
            // The field is written before the event fires, so a handler that reads the property
            // already sees the new value.
            field = value;
            changed?.Invoke(model, oldValue, value);
        }
    }

    /// <summary>
    /// With OptIn serialization, only members marked JsonProperty are read or written, so the
    /// events and backing fields stay out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RoomBitModel : IBitModel, IBitPosition<RoomBitModel>
    {
        /// <summary>
        /// CreateProtoRoomBit writes this into Bit.type; each model class has its own such string.
        /// </summary>
        public const string BitType = "room";

        /// <summary>
        /// Three kinds of room; the other names are the same kinds under the names the UI uses.
        /// </summary>
        public enum RoomType
        {
            Home,
            Lobby,
            Public,
            /// <summary>
            /// Each alias has its base member's underlying value, so RoomType.Keep == RoomType.Home
            /// is true and a switch can't list both as cases.
            /// </summary>
            Keep = Home,
            PrivatePersonal = Home,
            /// <summary>
            /// Differs from Lobby only in case, which C# allows because identifiers are
            /// case-sensitive.
            /// </summary>
            lobby = Lobby,
            Communal = Lobby,
            Editor = Lobby,
            Custom = Public,
            PublicPersonal = Public,
        }

        public enum RoomState
        {
            Open,
            Closed,
        }

        public event Action<RoomBitModel, string, string> NameChanged;
        public event Action<RoomBitModel, RoomType, RoomType> RoomTypeChanged;
        public event Action<RoomBitModel, RoomState, RoomState> RoomStateChanged;
        public event Action<RoomBitModel, Float4, Float4> ColorChanged;
        public event Action<RoomBitModel, Float3, Float3> PositionChanged;

        private string _name;
        private RoomType _type;
        private RoomState _state;
        private Float4 _color;
        private Float3 _position;

        /// <summary>
        /// Sets the backing fields directly rather than through the setters, so building a
        /// prototype raises no change event; serverId and type go on the Bit and everything else
        /// goes in data.
        /// </summary>
        public static Bit<RoomBitModel> CreateProtoRoomBit(uint serverId, string name, Float4 color, Float3 position, RoomType roomType, RoomState roomState)
            => new Bit<RoomBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new RoomBitModel { _name = name, _color = color, _position = position, _type = roomType, _state = roomState }
            };

        [JsonProperty("name")]
        public string Name { get => _name; set => BitModelField.Set(this, ref _name, value, NameChanged); }

        [JsonProperty("type")]
        public RoomType Type { get => _type; set => BitModelField.Set(this, ref _type, value, RoomTypeChanged); }

        [JsonProperty("state")]
        public RoomState State { get => _state; set => BitModelField.Set(this, ref _state, value, RoomStateChanged); }

        [JsonProperty("color")]
        public Float4 Color { get => _color; set => BitModelField.Set(this, ref _color, value, ColorChanged); }

        [JsonProperty("position")]
        public Float3 Position { get => _position; set => BitModelField.Set(this, ref _position, value, PositionChanged); }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StickyBitModel : IBitModel, IBitPosition<StickyBitModel>
    {
        public const string BitType = "sticky";

        public event Action<StickyBitModel, string, string> TextChanged;
        /// <summary>
        /// Unlike every other model event, this one passes only the new color, with neither the
        /// model nor the old value.
        /// </summary>
        public event Action<Float4> ColorChanged;
        public event Action<StickyBitModel, uint, uint> AuthorIDChanged;
        public event Action<StickyBitModel, Float3, Float3> PositionChanged;

        private string _text;
        private Float4 _color;
        private uint _lastAuthorId;
        private Float3 _position;

        /// <summary>
        /// LastEditedTimestamp goes through its plain auto-property, which has no event, and its
        /// string is stored exactly as given.
        /// </summary>
        public static Bit<StickyBitModel> CreateProtoStickyBit(uint serverId, string text, uint authorId, string editedTimestamp, Float3 position, Float4 color)
            => new Bit<StickyBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new StickyBitModel { _text = text, _lastAuthorId = authorId, LastEditedTimestamp = editedTimestamp, _position = position, _color = color }
            };

        [JsonProperty("text")]
        public string Text { get => _text; set => BitModelField.Set(this, ref _text, value, TextChanged); }

        [JsonProperty("color")]
        public Float4 Color
        {
            get => _color;
            set
            {
                // Compares with Float4's == operator instead of BitModelField.Set, so the
                // no-change test follows that operator.
                if (_color == value) return;
                _color = value;
                ColorChanged?.Invoke(value);
            }
        }

        [JsonProperty("lastAuthorId")]
        public uint LastAuthorID { get => _lastAuthorId; set => BitModelField.Set(this, ref _lastAuthorId, value, AuthorIDChanged); }

        /// <summary>UTC time of the last text edit, as written by TimeUtils.</summary>
        [JsonProperty("lastEditedTimestamp")]
        public string LastEditedTimestamp { get; set; }

        [JsonProperty("position")]
        public Float3 Position { get => _position; set => BitModelField.Set(this, ref _position, value, PositionChanged); }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ImageBitModel : IBitModel, IBitPosition<ImageBitModel>, IBitSize<ImageBitModel>
    {
        public const string BitType = "image";

        public event Action<ImageBitModel, Upload, Upload> UploadChanged;
        public event Action<ImageBitModel, Float2, Float2> SizeChanged;
        public event Action<ImageBitModel, Float3, Float3> PositionChanged;

        private Upload _upload;
        private Float2 _size;
        private Float3 _position;

        /// <summary>
        /// The local file a prototype bit was made from; PersistentDataStore.CreateBit uploads it
        /// and stores the Upload instead. Never stored in the bit.
        /// </summary>
        public string LocalFilePath { get; private set; }

        /// <summary>
        /// Leaves _upload null, and CreateBit reads that null as the sign that the local file still
        /// has to be uploaded.
        /// </summary>
        public static Bit<ImageBitModel> CreateProtoImageBit(uint serverId, string filePath, Float2 size, Float3 position)
            => new Bit<ImageBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new ImageBitModel { LocalFilePath = filePath, _size = size, _position = position }
            };

        // Replaced rather than populated in place, so a remote change reaches the setter; uploads
        // are the same when they name the same stored file.
        [JsonProperty("upload", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Upload Upload
        {
            get => _upload;
            set
            {
                // Returns early only when the hashedFilename values match and the two uploads are
                // both null or both non-null. Example: the old upload is null and the new Upload
                // has a null hashedFilename. The names match but the nullness differs, so the
                // event fires.
                if (_upload?.hashedFilename == value?.hashedFilename && (_upload == null) == (value == null)) return;
                var oldValue = _upload;
                _upload = value;
                UploadChanged?.Invoke(this, oldValue, value);
            }
        }

        [JsonProperty("size")]
        public Float2 Size { get => _size; set => BitModelField.Set(this, ref _size, value, SizeChanged); }

        [JsonProperty("position")]
        public Float3 Position { get => _position; set => BitModelField.Set(this, ref _position, value, PositionChanged); }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SmartUrlBitModel : IBitModel, IBitPosition<SmartUrlBitModel>, IBitSize<SmartUrlBitModel>
    {
        public const string BitType = "smartUrl";

        public event Action<SmartUrlBitModel, string, string> UrlChanged;
        public event Action<SmartUrlBitModel, string, string> TitleChanged;
        public event Action<SmartUrlBitModel, Float4, Float4> ColorChanged;
        public event Action<SmartUrlBitModel, Float2, Float2> SizeChanged;
        public event Action<SmartUrlBitModel, Float3, Float3> PositionChanged;

        private string _url;
        private string _title;
        private Float4 _color;
        private Float2 _size;
        private Float3 _position;

        /// <summary>
        /// UnfurlData has no backing field and no event, so it is stored as given and later changes
        /// to it notify nobody.
        /// </summary>
        public static Bit<SmartUrlBitModel> CreateProtoSmartUrlBit(uint serverId, string url, Unfurl unfurlData, Float2 size, string title, Float3 position, Float4 color)
            => new Bit<SmartUrlBitModel>
            {
                serverId = serverId,
                type = BitType,
                data = new SmartUrlBitModel { _url = url, UnfurlData = unfurlData, _size = size, _title = title, _position = position, _color = color }
            };

        [JsonProperty("url")]
        public string Url { get => _url; set => BitModelField.Set(this, ref _url, value, UrlChanged); }

        [JsonProperty("title")]
        public string Title { get => _title; set => BitModelField.Set(this, ref _title, value, TitleChanged); }

        [JsonProperty("color")]
        public Float4 Color { get => _color; set => BitModelField.Set(this, ref _color, value, ColorChanged); }

        /// <summary>What the backend read from the page at Url.</summary>
        [JsonProperty("unfurl")]
        public Unfurl UnfurlData { get; set; }

        [JsonProperty("size")]
        public Float2 Size { get => _size; set => BitModelField.Set(this, ref _size, value, SizeChanged); }

        [JsonProperty("position")]
        public Float3 Position { get => _position; set => BitModelField.Set(this, ref _position, value, PositionChanged); }
    }

    /// <summary>
    /// Bit kinds the app loads but has no view for; their stored fields are kept as they are.
    /// </summary>
    public class CountdownBitModel : IBitModel
    {
        /// <summary>
        /// JsonExtensionData collects every JSON property that matches no member into _data and
        /// writes them back out on serialization, which is how a round trip preserves them.
        /// </summary>
        [JsonExtensionData] private IDictionary<string, JToken> _data;
    }

    /// <summary>
    /// Uses the same mechanism as CountdownBitModel for the stacky bit kind.
    /// </summary>
    public class StackyBitModel : IBitModel
    {
        [JsonExtensionData] private IDictionary<string, JToken> _data;
    }
}
