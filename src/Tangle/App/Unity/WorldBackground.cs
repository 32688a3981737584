/*
 * Defines the world's clickable background rectangle and its bounds. Position and Size are
 * captured once at injection from the RectTransform. Later moves or resizes are not reflected.
 * Pointer clicks are observed only while the component is enabled and are forwarded to Clicked
 * subscribers.
 */
using System;
using JalroLix.Core.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity
{
    [RequireComponent( typeof( RectTransform))]
    public class WorldBackground : MonoBehaviour, IWorldBounds, IWorldBackground
    {
        ITangleLogger _logger;
        
        public Vector2 Position { get; private set; }
        public Vector2 Size { get; private set; }
        public event Action<PointerEventData> Clicked;

        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
            var rectTransform = transform as RectTransform;
            if (rectTransform != null)
            {
                // Position is the world position, while Size is the rect size in the transform's
                // own units, without scale applied.
                Position = transform.position;
                Size = rectTransform.rect.size;
            }
            else
            {
                _logger.Error("WorldBackground must be placed on a game-object with a RectTransform");
            }
        }

        void OnEnable()
        {
            JalroLix.UI.Observe.OnPointerClick(gameObject, OnClicked);
        }

        void OnDisable()
        {
            JalroLix.UI.Observe.StopOnPointerClick(gameObject, OnClicked);
        }

        void OnClicked(PointerEventData evt)
        {
            // SafeInvoke receives _logger.Exception alongside the event data.
            Clicked.SafeInvoke(evt, _logger.Exception);
        }
    }
}
