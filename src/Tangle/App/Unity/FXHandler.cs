/*
 * Spawns a confetti effect whenever a realtime message of type FXSpawn arrives and the user's
 * special-effects preference is on. The constructor subscribes to the message provider, and
 * Dispose unsubscribes. The constructor also loads the confetti prefab from Resources once, using
 * the "confettiType" path from remote config or falling back to "ConfettiFX". Each matching
 * message carries a JSON VFXData payload. Only its Position is used, to place a new prefab
 * instance under the FX holder.
 */
using Newtonsoft.Json;
using Tangle.App.Preferences;
using Tangle.Messaging;
using UnityEngine;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Payload shape for FXSpawn messages. Newtonsoft fills these public fields by matching JSON
    /// member names.
    /// </summary>
    public struct VFXData
    {
        public uint TargetUserId;
        public uint OriginUserId;
        public Float2 Position;
        public uint RoomId;

        public VFXData(uint targetUserId, uint originUserId, Float2 position, uint roomId)
        {
            TargetUserId = targetUserId;
            OriginUserId = originUserId;
            Position = position;
            RoomId = roomId;
        }
    }
    
    public class FXHandler : System.IDisposable
    {
        readonly Transform _fxHolder;
        readonly GameObject _confettiFX;
        readonly IMessageProvider _provider;
        readonly IRemoteConfiguration _remoteConfiguration;
        readonly ITangleLogger _logger;
        readonly IPreferencesProvider _preferences;

        public FXHandler(IMessageProvider provider, IRemoteConfiguration remoteConfiguration, ITangleLogger logger, Transform fxHolder, IPreferencesProvider preferences)
        {
            _fxHolder = fxHolder;
            _preferences = preferences;
            _provider = provider;
            _remoteConfiguration = remoteConfiguration;
            _logger = logger;

            // The handler is attached here and detached only in Dispose, so a handler that is
            // never disposed keeps receiving messages.
            _provider.MessageReceived += OnMessageReceived;

            if (_remoteConfiguration.AppAttributes.ServicesConfig.TryGetValue("confettiType", out var path))
            {
                _confettiFX = Resources.Load<GameObject>(path);
            }
            else
            {
                _logger.Warning("Could not find confetti type is remote config.");
                _confettiFX = Resources.Load<GameObject>("ConfettiFX");
            }
            
            if (_confettiFX == null)
            {
                _logger.Error("Failed to load confetti resource.");
            }
        }

        public void Dispose()
        {
            _provider.MessageReceived -= OnMessageReceived;
        }

        void OnMessageReceived(RealtimeMessage message)
        {
            // The preference is read on every message, so toggling it takes effect on the next
            // message without resubscribing.
            if(!_preferences.SpecialEffectsEnabled.GetValue()) return;
            
            switch (message.payloadType)
            {
                case RealtimeMessageType.FXSpawn:
                var vfxData = JsonConvert.DeserializeObject<VFXData>(message.payload);
                var fxGameObject = Object.Instantiate(_confettiFX, Vector3.zero, Quaternion.identity);
                fxGameObject.transform.SetParent(_fxHolder);
                // The instance is first created at the world origin and then parented. Overwriting
                // localPosition places it relative to the holder: Position (3, -2) gives local (3,
                // -2, 0).
                fxGameObject.transform.localPosition = new Vector3(vfxData.Position.X, vfxData.Position.Y, 0.0f);
                break;
            }
        }
    }
}
