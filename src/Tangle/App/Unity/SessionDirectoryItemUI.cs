using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// A row of the session directory; the spawner sorts rows by ItemName under their RoomType's title.
    /// </summary>
    public abstract class SessionDirectoryItemUI : MonoBehaviour
    {
        [Inject] protected ITangleLogger Logger;

        public abstract string ItemName { get; }

        public abstract RoomBitModel.RoomType RoomType { get; }
    }
}
