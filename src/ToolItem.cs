/*
 * Base for toolbar buttons that put an item into the world, either by dragging the icon out or by
 * clicking the button and then clicking in the world. While placing, the icon moves under the
 * pointer on a separate parent. Placement turns the screen point into a point on the z = 0 plane
 * and passes it to the subclass. Click mode subscribes to the app-wide left and right click
 * actions, and placing or cancelling unsubscribes them. The toggle mirrors the active state and
 * drives the animator, and switching it off ends a pending click placement.
 */
using System.Threading;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Tangle;
using Tangle.App;
using Tangle.App.Services.AudioFX;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Zenject;
using Toggle = UnityEngine.UI.Toggle;

public abstract class ToolItem : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerClickHandler, ITooltipTarget
{
    [SerializeField] private Toggle toggle;
    [SerializeField] private Animator animator;
    [SerializeField] private RectTransform icon;
    [SerializeField] private RectTransform background;
    [SerializeField] private RectTransform dragParent;
    [SerializeField] private UnityEngine.Localization.LocalizedString tooltip;
    
    private EntityGroup _entityGroup;
    private InputSystemUIInputModule _inputModule;
    private IWorldBounds _worldBounds;
    private IAudioFXService _audioFX;
    private ITangleLogger _logger;

    /// <summary>
    /// True while click mode waits for a click in the world.
    /// </summary>
    private bool _isClicked;
    /// <summary>
    /// True from a left drag until its end; this flag and the click flag make the icon follow the
    /// pointer and hide the tooltip.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// The icon's own parent, saved so it can return there after moving under dragParent.
    /// </summary>
    private Transform _iconParent;

    private const string BOOL_IS_ON = "isOn";

    /// <summary>
    /// Subclasses create the item at a world point on z = 0; the token cancels when this tool is
    /// destroyed.
    /// </summary>
    protected abstract UniTaskVoid CreateBit(Vector3 position, CancellationToken cancellationToken);

    [Inject]
    void Construct(EntityGroup entityGroup, InputSystemUIInputModule inputModule, IWorldBounds worldBounds, IAudioFXService audioFXService, ITangleLogger logger)
    {
        _entityGroup = entityGroup;
        _inputModule = inputModule;
        _worldBounds = worldBounds;
        _audioFX = audioFXService;
        _logger = logger;
    }

    private void Start()
    {
        _iconParent = icon.parent;
        toggle.onValueChanged.AddListener(HandleToggle);
        // Pointer moves are watched app-wide, so the icon can follow the cursor after a click,
        // away from the button.
        _inputModule.point.ToInputAction().performed += OnMovedMouseOrFinger;
    }

    private void OnDestroy()
    {
        if (toggle)
            toggle.onValueChanged.RemoveListener(HandleToggle);
        
        if (icon)
            icon.anchoredPosition = Vector2.zero;

        // Click handlers may never have been added; removing an absent handler from a C# event
        // does nothing.
        if (_inputModule)
        {
            _inputModule.point.ToInputAction().performed -= OnMovedMouseOrFinger;
            _inputModule.leftClick.ToInputAction().performed -= OnLeftClickedApp;
            _inputModule.rightClick.ToInputAction().performed -= OnRightClickedApp;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!eventData.IsLeftClickOrSingleTouch())
            return;

        _isDragging = true;
        MoveIconToMouse(eventData.position);
        // Turning the toggle on also runs HandleToggle, which sets the animator flag.
        toggle.isOn = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_isDragging)
            return;

        _isDragging = false;
        toggle.isOn = false;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(background, eventData.pressPosition, eventData.pressEventCamera, out var pressedPoint);
        // Releasing the drag over this button places nothing; the icon still goes back to its
        // slot.
        if (!eventData.hovered.Contains(gameObject))
            PlaceTool(eventData.position);
        ResetToolIconPosition();
    }

    public async void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.dragging)
            return;
        
        if (!eventData.IsLeftClickOrSingleTouch())
            return;

        // A click while already in click mode, or while the toggle is off, leaves click mode
        // instead of entering it.
        if (_isClicked || !toggle.isOn)
        {
            CancelPlacement();
            return;
        }

        _audioFX.Play(AudioKey.CLICK);
        _isClicked = true;
        // These stay subscribed until PlaceTool or CancelPlacement removes them.
        _inputModule.leftClick.ToInputAction().performed += OnLeftClickedApp;
        _inputModule.rightClick.ToInputAction().performed += OnRightClickedApp;
    }

    private void OnLeftClickedApp(InputAction.CallbackContext callbackContext)
    {
        // A value of 0 is a release, so only presses go on.
        var buttonDown = callbackContext.ReadValue<float>();
        if (buttonDown == 0)
            return;

        if (!IsInputWithinWorldBounds())
            return;

        if (!_isClicked)
            return;

        var raycast = _inputModule.GetLastRaycastResult(0);
        // Only a click that hits some object outside the toolbar places the item.
        if (!raycast.isValid || raycast.gameObject.GetComponentInParent<ToolBar>())
            return;

        ResetToolIconPosition();
        var mouseOrTouchPosition = GetMouseOrTouchPosition();
        PlaceTool(mouseOrTouchPosition);
        _isClicked = false;
        toggle.isOn = false;
    }

    private void OnRightClickedApp(InputAction.CallbackContext callbackContext)
    {
        var buttonDown = callbackContext.ReadValue<float>();
        if (buttonDown == 0)
            return;

        if (!IsInputWithinWorldBounds())
            return;
        
        CancelPlacement();
    }

    private void OnMovedMouseOrFinger(InputAction.CallbackContext callbackContext)
    {
        if (!IsInputWithinWorldBounds())
            return;

        if (_isClicked || _isDragging)
        {
            var mouseOrTouchPosition = GetMouseOrTouchPosition();
            MoveIconToMouse(mouseOrTouchPosition);
        }
    }

    private void PlaceTool(Vector2 screenPosition)
    {
        // Selected entities are deselected even when no world point is found below.
        foreach (var entity in _entityGroup.Selected())
        {
            entity.Deselect();
        }
        
        // If the ray misses the plane, nothing is created and the click handlers stay subscribed.
        if (!GetWorldPosition(screenPosition, out var position))
            return;

        CreateBit(position, this.GetCancellationTokenOnDestroy()).Forget();
        
        PlayCreationSFX();

        _inputModule.leftClick.ToInputAction().performed -= OnLeftClickedApp;
        _inputModule.rightClick.ToInputAction().performed -= OnRightClickedApp;
    }
    
    private void CancelPlacement()
    {
        _isDragging = false;
        toggle.isOn = false;

        // Sound and icon reset happen only when leaving click mode.
        if (_isClicked) 
        {
            _isClicked = false;
            ResetToolIconPosition();
            _audioFX.Play(AudioKey.DISMISS);
        }

        _inputModule.leftClick.ToInputAction().performed -= OnLeftClickedApp;
        _inputModule.rightClick.ToInputAction().performed -= OnRightClickedApp;
    }

    private bool IsInputWithinWorldBounds()
    {
        // Both checks use the current pointer position.
        return GetWorldPosition(GetMouseOrTouchPosition(), out var worldPoint) && _worldBounds.IsWithinBounds(worldPoint);
    }

    private Vector2 GetMouseOrTouchPosition()
    {
        return  _inputModule.point.action.ReadValue<Vector2>();
    }

    private bool GetWorldPosition(Vector2 screenPosition, out Vector3 position)
    {
        var cameraRay = RectTransformUtility.ScreenPointToRay(Camera.main, screenPosition);
        // A ray parallel to this plane, or meeting it behind the camera, makes Raycast return
        // false.
        var plane = new Plane(Vector3.forward, Vector3.zero);
        if (!plane.Raycast(cameraRay, out var distance))
        {
            position = default;
            return false;
        }

        position = cameraRay.GetPoint(distance);
        return true;
    }
    
    private void MoveIconToMouse(Vector2 inputPosition)
    {
        // worldPositionStays keeps the icon's on-screen look across the re-parenting before it is
        // moved.
        icon.SetParent(dragParent, true);
        icon.position = inputPosition;
    }
    
    private void ResetToolIconPosition()
    {
        // Re-parents without keeping world position, then puts the icon back on its anchor.
        icon.SetParent(_iconParent, false);
        icon.anchoredPosition = Vector2.zero;
    }

    public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
    {
        while (!tooltipTargetChangedCancellation.IsCancellationRequested)
        {
            // The text is cleared every frame while placing; the loop ends when the tooltip target
            // changes.
            var showTooltip = !_isClicked && !_isDragging;
            tooltipData.Text = showTooltip ? tooltip.GetLocalizedString() : null;
            await UniTask.NextFrame(tooltipTargetChangedCancellation);
        }
    }

    private void HandleToggle(bool isOn)
    {
        animator.SetBool(BOOL_IS_ON, isOn);
        
        // Switching the toggle off from anywhere ends an active click placement.
        if (!isOn && _isClicked)
        {
            CancelPlacement();
        }
    }

    protected virtual void PlayCreationSFX()
    {
        _audioFX.Play(AudioKey.ITEM_CREATE);
    }
}
