using JalroLix.AbsurdServer;
using OneOf;
using Tangle.App.Input;
using Tangle.Interfaces;
using Zenject;
using Cysharp.Threading.Tasks;
using System;
using Tangle.Unity;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using ErrorCode = JalroLix.AbsurdServer.ErrorCode;

namespace Tangle.App.Unity.Entities
{
    public abstract class BitEntity : Entity
    {
        public abstract AbstractBit AbstractBit { get; }
    }

    public class BitEntityFactory<TBitModel> : PlaceholderFactory<Bit<TBitModel>, BitEntity<TBitModel>> where TBitModel : IBitModel
    {
    }

    /// <summary>
    /// 
    /// Data explicity owned by this class
    /// TBitModel: BitModel,
    /// Bit<TBitDataModel>, 
    /// IMovable,
    /// IDeletable,
    /// ISelectable,
    /// ISizable,
    /// IPositionable
    /// 
    /// 
    /// Updates Local Data & Remote Data
    /// IMovable writes to IPositionable writes to TBitModel
    /// ISelectable writes to TBitModel
    /// ISizeable writes to TBitModel
    /// IDeletable writes to TBitModel && Bit<TBitDataModel>
    /// 
    /// Updates SELF
    /// IMovable reads From IPositionable, IDeletable, ISelectable
    /// ISelectable reads from ISelectable
    /// ISizeable reads from ISizable
    /// IPositionable IS Set from ISizeable
    /// IDeletable reads from IDeletable
    ///
    /// Abstract components can be added/removed at runtime
    /// The Entity Components can be loosely coupled such that if a movable controller needs an interactable (for example), 
    /// and it does not exist in this especific prefab, 
    /// the movable controller can create a dummy interactable default object, or reference it from another location (as long as it is correctly syncronized)
    /// 
    /// The goal is to maintain these components are independant of one another, so we can migrate place them where we want and change on the fly (for dynamic rooms)
    /// </summary>
    public abstract class BitEntity<TBitModel> : BitEntity, IFocusable
        where TBitModel: IBitModel
    {
        [Inject] private PersistentDataStore _persistentDataStore;
        [Inject] private Tangle.RealtimeMovement.IMovementProvider _movementProvider;
        [Inject] private IWorldBounds _space;

        // Injected by Zenject
        [Inject] public Bit<TBitModel> Bit { get; private set; }
        /// <summary>
        /// Injected after construction, so these fields are null in constructors and field
        /// initializers.
        /// </summary>
        [Inject] protected ITangleLogger Logger;
        [Inject] protected IFocusManager FocusManger;
        [Inject] protected IInputSystem InputSystem;

        public bool IsInputFocused => FocusManger?.CurrentFocusable == this;
        public event Action<bool> FocusChanged;

        public override AbstractBit AbstractBit => Bit;

        protected void SaveBitData()
        {
            // The save runs in the background and its result or error code is not checked here; it
            // is cancelled when this object is destroyed.
            UniTask<OneOf<Bit<TBitModel>, JalroLix.AbsurdServer.ErrorCode>[]> Save() => _persistentDataStore.UpdateBits(new[] { Bit }, this.GetCancellationTokenOnDestroy()).AsUniTask();
            UniTask.Create(Save);
        }

        /// <summary>
        /// Used to create a default invisible position.
        /// Because position is given at runtime this is the only thing we can do from our Awake() methods.
        /// </summary>
        protected RealtimePosition CreateUninitializedDefaultPositionable(IBitPosition<TBitModel> bitPosition)
        {
            // Starts at the position stored in the bit data and is clamped to the injected world
            // bounds.
            var start = new GridPosition(transform, bitPosition.Position.AsVector3(), _space);
            var realtimePos = new RealtimePosition(start, _movementProvider, Bit.bitId);
            return realtimePos;
        }

        protected void BindPosition(IBitPosition<TBitModel> bitPosition, IPositionable positionable)
        {
            // Remote position changes come in through the bit data, and local moves go back out
            // through the positionable; both must be removed with UnBindPosition to avoid calls
            // after disposal.
            bitPosition.PositionChanged += HandleRemotePositionChanged;
            positionable.UpdateBitPositionRequested += HandleUpdateBitPositionRequested;
        }

        protected void UnBindPosition(IBitPosition<TBitModel> bitPosition, IPositionable positionable)
        {
            bitPosition.PositionChanged -= HandleRemotePositionChanged;
            positionable.UpdateBitPositionRequested -= HandleUpdateBitPositionRequested;
        }

        protected IMovable CreateDefaultMovable(IPositionable positionable)
        {
            return new TransformMove(positionable);
        }

        protected IDeletable CreateDefaultDeletable()
        {
            return new Tangle.App.Unity.Entities.Deletable.DeletableBit(AbstractBit, _persistentDataStore);
        }

        protected ISelectable CreateDefaultSelectable(GameObject[] selectTargets)
        {
            return new GameObjectSelect(selectTargets);
        }

        protected ISizable CreateDefaultSizeable(IBitSize<TBitModel> bitSize, float targetAspectRatio, RectTransform rectTransform)
        {
            return new RectTransformSize(bitSize.Size.AsVector2(), targetAspectRatio, rectTransform);
        }

        protected void BindSizable(ISizable sizable)
        {
            sizable.SyncRequested += HandleUpdateBitSizeRequested;
        }
        protected void UnBindSizable(ISizable sizable)
        {
            sizable.SyncRequested -= HandleUpdateBitSizeRequested;
        }

        protected void BindBitSize(IBitSize<TBitModel> bitSize)
        {
            bitSize.SizeChanged += HandleRemoteSizeChanged;
        }

        protected void UnBindBitSize(IBitSize<TBitModel> bitSize)
        {
            bitSize.SizeChanged -= HandleRemoteSizeChanged;
        }

        private void HandleRemoteSizeChanged(TBitModel data, Float2 previousSize, Float2 newSize)
        {
            try
            {
                // False stops the size from being written back to the bit data while a remote
                // value is applied.
                Sizable.SetSize(newSize.AsVector2(), false);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        private void HandleUpdateBitSizeRequested(Vector2 newSize)
        {
            // Bit data that has no size does nothing.
            if (Bit.data is IBitSize<TBitModel> bitSizeModel)
                bitSizeModel.Size = newSize.AsFloat2();
        }

        private void HandleRemotePositionChanged(TBitModel bitModel, Float3 previousPosition, Float3 newPosition)
        {
            try
            {
                // Changes within a squared distance of 0.001 of the current target are ignored, so
                // the values written back during local moves do not restart movement.
                if ((newPosition - Positionable.Get().AsFloat3()).sqrMagnitude < 0.001f)
                {
                    // Ignore clock tick events for position, TransformPositions manages
                    // moving and smoothing towards a desired location
                    return;
                }

                if (Positionable.TryRequestOwnership())
                {
                    // False stops this remote position from being written back to the bit data.
                    Positionable.Set(newPosition.AsVector3(), false);
                    Positionable.TryClearOwnership();
                }
                else
                {
                    Debug.LogWarning(
                        "Unable to request ownership on position after receiving a bit position change.");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }
        
        private void HandleUpdateBitPositionRequested(Vector3 newPosition)
        {
            // Bit data that has no position does nothing.
            if (Bit.data is IBitPosition<TBitModel> bitPositionModel)
                bitPositionModel.Position = newPosition.AsFloat3();
        }

        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.Invoke(gainedFocus);
        }
    }
}
