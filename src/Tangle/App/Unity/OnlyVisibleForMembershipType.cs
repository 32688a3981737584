/*
 * Shows or hides its own GameObject depending on the type of the current membership reported by
 * the injected feature set. Start subscribes to MembershipChanged and immediately applies the
 * current membership, and OnDestroy unsubscribes. Construct must therefore have run before Start.
 * In Visible mode the object stays active only when the membership type is listed in types, and
 * Invisible mode reverses this. A null membership deactivates the object when
 * hideWhenNoMembershipSet is true and otherwise leaves its active state as it was.
 */
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle.App;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class OnlyVisibleForMembershipType : MonoBehaviour
    {
        private enum State
        {
            Visible,
            Invisible,
        }

        [SerializeField] private State state;
        [SerializeField] private MembershipType[] types;

        [SerializeField] private bool hideWhenNoMembershipSet = true;

        private IFeatureSet _featureSet;
        private ITangleLogger _logger;

        [Inject]
        public void Construct(IFeatureSet featureSet, ITangleLogger logger)
        {
            _featureSet = featureSet;
            _logger = logger;
        }

        private void Start()
        {
            _featureSet.MembershipChanged += OnMembershipChanged;
            OnMembershipChanged(_featureSet, _featureSet.CurrentMembership);
        }

        private void OnDestroy()
        {
            _featureSet.MembershipChanged -= OnMembershipChanged;
        }

        private void OnMembershipChanged(IFeatureSet sender, Membership? newMembership)
        {
            if (newMembership == null)
            {
                if (hideWhenNoMembershipSet)
                    gameObject.SetActive(false);
                return;
            }
            
            // With an empty types array this is false, so Visible hides the object and Invisible
            // shows it.
            bool hasRequestedType = types.Any(t => t == newMembership.Value.type);
            
            switch (state)
            {
                case State.Visible:
                    gameObject.SetActive(hasRequestedType);
                    break;
                case State.Invisible:
                    gameObject.SetActive(!hasRequestedType);
                    break;
                default:
                    _logger.Error($"Visibility state unsupported: {state}");
                    break;
            }
        }

    }
}
