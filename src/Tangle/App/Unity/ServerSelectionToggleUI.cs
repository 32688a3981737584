/*
 * A Toggle that remembers which Server it represents and shows that server's name on its label.
 */
using JalroLix.AbsurdServer;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.UI;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity
{
    public class ServerSelectionToggleUI : Toggle
    {
        public Server Server { get; private set; }
        
        [SerializeField]
        private Text label;

        public void Initialize(Server server)
        {
            Server = server;
            gameObject.SetActive(true);

            // Falls back to the first Text found on this object or its children when no label was
            // assigned.
            if (label == null) label = GetComponentInChildren<Text>();
            
            label.text = server.name;
        }
    }
}
