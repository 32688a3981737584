/*
 * Replaces the head shape by destroying the current instance and instantiating the chosen prefab
 * under a parent. It hands the new instance's reaction slot to AvatarReactions. Then it forwards
 * the same data to every binding inside it.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HeadShapeBinding : MonoBehaviour, ICustomizationBinding<HeadData>
    {
        [SerializeField] private Transform headShapeParent;
        [SerializeField] private GameObject currentHeadShape;
        [SerializeField] private AvatarReactions avatarReactions;

        private AvatarReactionSlotContainer _avatarReactionSlot;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            // Unity's Destroy is deferred to the end of the frame, so the old shape still exists
            // briefly beside the new one.
            if (currentHeadShape)
                Destroy(currentHeadShape);
            
            currentHeadShape = Instantiate(data.Head.HeadShapePrefab, headShapeParent);

            // TryGetComponent looks only on the prefab root; if the root has no slot container,
            // HeadReactions is not reassigned.
            if (currentHeadShape.TryGetComponent(out _avatarReactionSlot))
                avatarReactions.HeadReactions = _avatarReactionSlot;

            // Passing true includes inactive children, and the root's own components are searched
            // too. This lets bindings in the fresh instance receive data they would otherwise
            // miss, since they did not exist when the change began.
            var bindings = currentHeadShape.GetComponentsInChildren<ICustomizationBinding>(true);
            foreach (var binding in bindings)
                binding.OnAvatarDataChanged(data);
        }
    }
}
