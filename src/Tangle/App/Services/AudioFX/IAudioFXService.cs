/*
 * Plays named sound effects. AudioKey is a closed set of keys, because its constructor is private
 * and only the static fields create instances. Callers pass these instances, with an optional
 * volume and an optional Float2 position, to IAudioFXService.
 */
namespace Tangle.App.Services.AudioFX
{
    /// <summary>Plays the app's sound effects by key, unless CanPlayAudio is off.</summary>
    public interface IAudioFXService
    {
        float UIVolume { get; set; }
        bool CanPlayAudio { get; set; }

        /// <summary>
        /// The volume parameter defaults to 1 when omitted.
        /// </summary>
        void Play(AudioKey sfxKey, float volume = 1);
        void Play(AudioKey sfxKey, Float2 position, float volume = 1);
    }

    /// <summary>A sound effect; Key names its entry in the global sound bank.</summary>
    public sealed class AudioKey
    {
        /// <summary>
        /// Equality is by reference, since Equals is not overridden; this works because these
        /// fields are the only instances that exist.
        /// </summary>
        public static readonly AudioKey CLICK = new AudioKey("click");
        public static readonly AudioKey DISMISS = new AudioKey("dismiss");
        public static readonly AudioKey NEGATIVE_FEEDBACK = new AudioKey("negative_feedback");
        public static readonly AudioKey ITEM_CREATE = new AudioKey("item_create");
        public static readonly AudioKey ITEM_DELETE = new AudioKey("item_delete");
        public static readonly AudioKey SERVER_JOIN = new AudioKey("server_join");
        public static readonly AudioKey DOOR_KNOCK = new AudioKey("door_knock");
        public static readonly AudioKey MOVEMODECURSOR_ON = new AudioKey("movemodecursor_on");
        public static readonly AudioKey MOVEMODECURSOR_OFF = new AudioKey("movemodecursor_off");
        public static readonly AudioKey AVATAR_RESET = new AudioKey("avatar_reset");
        public static readonly AudioKey AVATAR_RANDOMIZE = new AudioKey("avatar_randomize");
        public static readonly AudioKey AVATAR_SAVE = new AudioKey("avatar_save");
        public static readonly AudioKey AVATAR_CHANGE_CLOTHING = new AudioKey("avatar_change_clothing");
        public static readonly AudioKey AVATAR_CHANGE_BODY = new AudioKey("avatar_change_body");
        public static readonly AudioKey DOOR_OPEN = new AudioKey("door_open");
        public static readonly AudioKey DOOR_CLOSE = new AudioKey("door_close");
        public static readonly AudioKey USER_JOIN = new AudioKey("user_join");
        public static readonly AudioKey USER_LEAVE = new AudioKey("user_leave");
        public static readonly AudioKey AIRHORN = new AudioKey("airhorn");

        /// <summary>
        /// The bank lookup string, for example "airhorn" for AIRHORN.
        /// </summary>
        public string Key { get; }

        private AudioKey(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Returns the key, so logging an AudioKey prints for example "door_knock".
        /// </summary>
        public override string ToString() => Key;
    }
}
