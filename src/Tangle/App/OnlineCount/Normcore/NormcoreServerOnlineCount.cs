/*
 * Tracks the number of users in one server's session dictionary model and reports changes through
 * UserCountChanged. Bind attaches to a model, taking its current entry count and subscribing to
 * insertions and removals; Unbind detaches and resets to no server and a count of zero.
 */
using System;
using JalroLix.AbsurdServer;
using Normal.Realtime.Collections;
using Tangle.CommonRealtime;

namespace Tangle.App.OnlineCount.Normcore
{
    public partial class NormcoreServerOnlineCount : IServerOnlineCount
    {
        private readonly ITangleLogger _logger;

        public Server? Server { get; private set; }
        public uint OnlineCount { get; private set; }
        
        public event Action<uint> UserCountChanged;
        
        private SessionIdModelDictionary _currentDictionaryModel;

        public NormcoreServerOnlineCount(ITangleLogger logger)
        {
            _logger = logger;

            Server = null;
            OnlineCount = 0;
        }

        public void Bind(Server server, SessionIdModelDictionary normcoreDictionaryModel)
        {
            // Unbinding first drops handlers on any previously bound model, so rebinding never
            // leaves two models feeding this count.
            Unbind();

            Server = server;
            _currentDictionaryModel = normcoreDictionaryModel;

            // Starting value from the model's entries; for example, three session entries give
            // OnlineCount 3 before any event fires.
            OnlineCount = (uint)_currentDictionaryModel.sessionUserModels.Count;
            _currentDictionaryModel.sessionUserModels.didInsertModelForKey += OnUserCountDidChange;
            _currentDictionaryModel.sessionUserModels.didRemoveModelForKey += OnUserCountDidChange;
        }
        
        public void Unbind()
        {
            // The reset happens even when nothing is bound, so calling Unbind twice is harmless.
            Server = null;
            OnlineCount = 0;

            if (_currentDictionaryModel == null)
            {
                return;
            }
            
            _currentDictionaryModel.sessionUserModels.didInsertModelForKey -= OnUserCountDidChange;
            _currentDictionaryModel.sessionUserModels.didRemoveModelForKey -= OnUserCountDidChange;

            _currentDictionaryModel = null;
        }

        private void OnUserCountDidChange(StringKeyDictionary<SessionIdModel> dictionary, string key, SessionIdModel model, bool remote)
        {
            // Insertions and removals share this handler; the model argument is dropped and the
            // change goes to the three-argument overload.
            OnUserCountDidChange(dictionary, key, remote);
        }
    }
}
