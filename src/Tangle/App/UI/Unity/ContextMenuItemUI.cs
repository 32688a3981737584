/*
 * One menu row: OnSelect shows the item's label, waits for the button's next click and then runs
 * the item's action, while Get and Release only switch the row on and off for the pool.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.UI.Unity
{
    public class ContextMenuItemUI : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        public async UniTask OnSelect(ContextMenuItem item, CancellationToken cancellationToken)
        {
            label.text = item.label;
            await button.OnClickAsync(cancellationToken);
            item.action?.Invoke();
        }

        public void Get()
        {
            gameObject.SetActive(true);
        }
        
        public void Release()
        {
            gameObject.SetActive(false);
        }
    }
}
