/*
 * Contract for a background that raises Clicked with Unity's PointerEventData.
 */
using System;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity
{
    public interface IWorldBackground
    {
        public event Action<PointerEventData> Clicked;
    }
}
