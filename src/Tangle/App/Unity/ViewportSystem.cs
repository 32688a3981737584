/*
 * Exposes the scene's Viewport and a MoveMode flag. Setting MoveMode raises MoveModeChanged,
 * carrying the new value, only when the value actually differs from the current one.
 */
using System;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class ViewportSystem : MonoBehaviour
    {
        [SerializeField] private Viewport viewport;

        public Viewport Viewport => viewport;

        public event Action<bool> MoveModeChanged;

        private bool _moveMode;
        public bool MoveMode
        {
            get => _moveMode;
            set
            {
                if (_moveMode == value) return;
                _moveMode = value;
                MoveModeChanged?.Invoke(value);
            }
        }

        private ILocalUserPanelState _localUserPanel;
    }
}
