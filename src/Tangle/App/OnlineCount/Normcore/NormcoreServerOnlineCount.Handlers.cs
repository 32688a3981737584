using Normal.Realtime.Collections;
using Tangle.CommonRealtime;

namespace Tangle.App.OnlineCount.Normcore
{
    public partial class NormcoreServerOnlineCount
    {
        /// <summary>
        /// One entry per online user, so the count is the dictionary's size after each insert or
        /// removal.
        /// </summary>
        private void OnUserCountDidChange(StringKeyDictionary<SessionIdModel> dictionary, string key, bool remote)
        {
            OnlineCount = (uint)dictionary.Count;
            UserCountChanged?.Invoke(OnlineCount);
        }
    }
}
