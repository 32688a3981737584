// The class the Input System generates from the app's action asset (TangleActions.inputactions):
// the asset's JSON read by InputActionAsset.FromJson, its action maps UI, Session, EntitySelection and
// SettingsMenu, each as a struct over this instance, and the Windows and Mac control schemes. Keyboard
// shortcuts are single keys or modifier composites (Ctrl on Windows, Cmd on Mac); pointer actions are
// bound to the mouse.
using System;
using UnityEngine.InputSystem;

public partial class @TangleActions : IDisposable
{
    /// <summary>
    /// Owns every map, action and binding below; the constructor reads the map and action fields
    /// from it once.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Parses the action JSON and looks up each map and action by name. Nothing is enabled here, so
    /// callers enable the whole asset or single maps afterwards.
    /// </summary>
    public @TangleActions()
    {
        // Each OneModifier composite entry is followed by its modifier and binding parts. The
        // entry itself has an empty group, while the parts carry Windows or Mac, the strings a
        // binding mask by group compares against. The Mac composites bind leftMeta only.
        asset = InputActionAsset.FromJson(@"
{
    ""name"": ""TangleActions"",
    ""maps"": [
        {
            ""name"": ""UI"",
            ""actions"": [
                {""name"": ""Submit"", ""type"": ""Button""},
                {""name"": ""Cancel"", ""type"": ""Button""},
                {""name"": ""Point"", ""type"": ""PassThrough""},
                {""name"": ""Click"", ""type"": ""Button""},
                {""name"": ""ScrollWheel"", ""type"": ""PassThrough""},
                {""name"": ""MiddleClick"", ""type"": ""PassThrough""},
                {""name"": ""RightClick"", ""type"": ""PassThrough""},
                {""name"": ""Tab"", ""type"": ""Button""}
            ],
            ""bindings"": [
                {""path"": ""<Keyboard>/enter"", ""groups"": ""Windows;Mac"", ""action"": ""Submit""},
                {""path"": ""<Keyboard>/numpadEnter"", ""groups"": ""Windows;Mac"", ""action"": ""Submit""},
                {""path"": ""<Keyboard>/escape"", ""groups"": ""Windows;Mac"", ""action"": ""Cancel""},
                {""path"": ""<Mouse>/position"", ""groups"": ""Windows;Mac"", ""action"": ""Point""},
                {""path"": ""<Mouse>/leftButton"", ""groups"": ""Windows;Mac"", ""action"": ""Click""},
                {""path"": ""<Mouse>/scroll"", ""groups"": ""Windows;Mac"", ""action"": ""ScrollWheel""},
                {""path"": ""<Mouse>/middleButton"", ""groups"": ""Windows;Mac"", ""action"": ""MiddleClick""},
                {""path"": ""<Mouse>/rightButton"", ""groups"": ""Windows;Mac"", ""action"": ""RightClick""},
                {""path"": ""<Keyboard>/tab"", ""groups"": ""Windows;Mac"", ""action"": ""Tab""}
            ]
        },
        {
            ""name"": ""Session"",
            ""actions"": [
                {""name"": ""RaiseFingies"", ""type"": ""PassThrough""},
                {""name"": ""ToggleMic"", ""type"": ""Button""},
                {""name"": ""ToggleVideo"", ""type"": ""Button""},
                {""name"": ""ZoomIn"", ""type"": ""Button""},
                {""name"": ""ZoomOut"", ""type"": ""Button""},
                {""name"": ""Away"", ""type"": ""Button""},
                {""name"": ""SetUserStatus"", ""type"": ""Button""},
                {""name"": ""ToggleMoveMode"", ""type"": ""Button""},
                {""name"": ""ToggleCursors"", ""type"": ""Button""},
                {""name"": ""CameraFit"", ""type"": ""Button""},
                {""name"": ""ToggleDoorState"", ""type"": ""Button""},
                {""name"": ""Airhorn"", ""type"": ""Button""},
                {""name"": ""Home"", ""type"": ""Button""},
                {""name"": ""Confetti"", ""type"": ""Button""},
                {""name"": ""EnvironmentalVolumeUp"", ""type"": ""Button""},
                {""name"": ""EnvironmentalVolumeDown"", ""type"": ""Button""},
                {""name"": ""PasteLink"", ""type"": ""Button""},
                {""name"": ""ToggleFullscreen"", ""type"": ""Button""}
            ],
            ""bindings"": [
                {""path"": ""<Keyboard>/f"", ""groups"": ""Windows;Mac"", ""action"": ""RaiseFingies""},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleMic"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""groups"": ""Windows"", ""action"": ""ToggleMic"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/d"", ""groups"": ""Windows"", ""action"": ""ToggleMic"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleMic"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/leftMeta"", ""groups"": ""Mac"", ""action"": ""ToggleMic"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/d"", ""groups"": ""Mac"", ""action"": ""ToggleMic"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleVideo"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""groups"": ""Windows"", ""action"": ""ToggleVideo"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/e"", ""groups"": ""Windows"", ""action"": ""ToggleVideo"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleVideo"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/leftMeta"", ""groups"": ""Mac"", ""action"": ""ToggleVideo"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/e"", ""groups"": ""Mac"", ""action"": ""ToggleVideo"", ""isPartOfComposite"": true},
                {""path"": ""<Keyboard>/equals"", ""groups"": ""Windows;Mac"", ""action"": ""ZoomIn""},
                {""path"": ""<Keyboard>/numpadPlus"", ""groups"": ""Windows;Mac"", ""action"": ""ZoomIn""},
                {""path"": ""<Keyboard>/minus"", ""groups"": ""Windows;Mac"", ""action"": ""ZoomOut""},
                {""path"": ""<Keyboard>/numpadMinus"", ""groups"": ""Windows;Mac"", ""action"": ""ZoomOut""},
                {""path"": ""<Keyboard>/a"", ""groups"": ""Windows;Mac"", ""action"": ""Away""},
                {""path"": ""<Keyboard>/s"", ""groups"": ""Windows;Mac"", ""action"": ""SetUserStatus""},
                {""path"": ""<Keyboard>/space"", ""groups"": ""Windows;Mac"", ""action"": ""ToggleMoveMode""},
                {""path"": ""<Keyboard>/k"", ""groups"": ""Windows;Mac"", ""action"": ""ToggleCursors""},
                {""path"": ""<Keyboard>/z"", ""groups"": ""Windows;Mac"", ""action"": ""CameraFit""},
                {""path"": ""<Keyboard>/l"", ""groups"": ""Windows;Mac"", ""action"": ""ToggleDoorState""},
                {""path"": ""<Keyboard>/1"", ""groups"": ""Windows;Mac"", ""action"": ""Airhorn""},
                {""path"": ""<Keyboard>/home"", ""groups"": ""Windows;Mac"", ""action"": ""Home""},
                {""path"": ""<Keyboard>/h"", ""groups"": ""Windows;Mac"", ""action"": ""Home""},
                {""path"": ""<Keyboard>/2"", ""groups"": ""Windows;Mac"", ""action"": ""Confetti""},
                {""path"": ""<Keyboard>/rightBracket"", ""groups"": ""Windows;Mac"", ""action"": ""EnvironmentalVolumeUp""},
                {""path"": ""<Keyboard>/leftBracket"", ""groups"": ""Windows;Mac"", ""action"": ""EnvironmentalVolumeDown""},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""PasteLink"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""groups"": ""Windows"", ""action"": ""PasteLink"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/v"", ""groups"": ""Windows"", ""action"": ""PasteLink"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""PasteLink"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/leftMeta"", ""groups"": ""Mac"", ""action"": ""PasteLink"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/v"", ""groups"": ""Mac"", ""action"": ""PasteLink"", ""isPartOfComposite"": true},
                {""path"": ""<Keyboard>/f11"", ""groups"": ""Windows;Mac"", ""action"": ""ToggleFullscreen""}
            ]
        },
        {
            ""name"": ""EntitySelection"",
            ""actions"": [
                {""name"": ""Delete"", ""type"": ""Button""},
                {""name"": ""Copy"", ""type"": ""Button""}
            ],
            ""bindings"": [
                {""path"": ""<Keyboard>/delete"", ""groups"": ""Windows;Mac"", ""action"": ""Delete""},
                {""path"": ""<Keyboard>/backspace"", ""groups"": ""Windows;Mac"", ""action"": ""Delete""},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""Copy"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""groups"": ""Windows"", ""action"": ""Copy"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/c"", ""groups"": ""Windows"", ""action"": ""Copy"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""Copy"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/leftMeta"", ""groups"": ""Mac"", ""action"": ""Copy"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/c"", ""groups"": ""Mac"", ""action"": ""Copy"", ""isPartOfComposite"": true}
            ]
        },
        {
            ""name"": ""SettingsMenu"",
            ""actions"": [
                {""name"": ""ToggleMenu"", ""type"": ""Button""}
            ],
            ""bindings"": [
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleMenu"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/ctrl"", ""groups"": ""Windows"", ""action"": ""ToggleMenu"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/comma"", ""groups"": ""Windows"", ""action"": ""ToggleMenu"", ""isPartOfComposite"": true},
                {""name"": ""OneModifier"", ""path"": ""OneModifier"", ""groups"": """", ""action"": ""ToggleMenu"", ""isComposite"": true},
                {""name"": ""modifier"", ""path"": ""<Keyboard>/leftMeta"", ""groups"": ""Mac"", ""action"": ""ToggleMenu"", ""isPartOfComposite"": true},
                {""name"": ""binding"", ""path"": ""<Keyboard>/comma"", ""groups"": ""Mac"", ""action"": ""ToggleMenu"", ""isPartOfComposite"": true}
            ]
        }
    ],
    ""controlSchemes"": [
        {""name"": ""Windows"", ""bindingGroup"": ""Windows""},
        {""name"": ""Mac"", ""bindingGroup"": ""Mac""}
    ]
}");
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // throwIfNotFound makes a name missing from the JSON fail here, in the constructor,
        // instead of leaving a null field. Submit is bound to Enter or numpad Enter in both
        // schemes.
        m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
        // Cancel is bound to Escape alone in both schemes.
        m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
        // A PassThrough on mouse position is performed on every value change, with no press
        // threshold of the kind a Button uses.
        m_UI_Point = m_UI.FindAction("Point", throwIfNotFound: true);
        // The left mouse button is a Button action, while the middle and right buttons below are
        // PassThrough.
        m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
        // Mouse scroll is a PassThrough, so each scroll delta is delivered as it changes.
        m_UI_ScrollWheel = m_UI.FindAction("ScrollWheel", throwIfNotFound: true);
        // As a PassThrough, a release is reported as well as a press, so handlers read the value
        // to tell the two apart.
        m_UI_MiddleClick = m_UI.FindAction("MiddleClick", throwIfNotFound: true);
        // Uses the same PassThrough handling as MiddleClick, on the right mouse button.
        m_UI_RightClick = m_UI.FindAction("RightClick", throwIfNotFound: true);
        // The Tab key, in both schemes.
        m_UI_Tab = m_UI.FindAction("Tab", throwIfNotFound: true);
        // Session
        m_Session = asset.FindActionMap("Session", throwIfNotFound: true);
        // The bare F key as a PassThrough, so pressing and releasing it both arrive as performed
        // callbacks.
        m_Session_RaiseFingies = m_Session.FindAction("RaiseFingies", throwIfNotFound: true);
        // Ctrl+D under Windows and left Command+D under Mac. Both composites sit on one action, so
        // without a binding mask both are active at once.
        m_Session_ToggleMic = m_Session.FindAction("ToggleMic", throwIfNotFound: true);
        // Ctrl+E on Windows and left Command+E on Mac, built the same way as ToggleMic.
        m_Session_ToggleVideo = m_Session.FindAction("ToggleVideo", throwIfNotFound: true);
        // The equals key or numpad plus, with no modifier, so a plain '=' zooms in.
        m_Session_ZoomIn = m_Session.FindAction("ZoomIn", throwIfNotFound: true);
        // The minus key or numpad minus, with no modifier.
        m_Session_ZoomOut = m_Session.FindAction("ZoomOut", throwIfNotFound: true);
        // The bare A key in both schemes, like the single-letter actions that follow.
        m_Session_Away = m_Session.FindAction("Away", throwIfNotFound: true);
        m_Session_SetUserStatus = m_Session.FindAction("SetUserStatus", throwIfNotFound: true);
        // The space bar, in both schemes.
        m_Session_ToggleMoveMode = m_Session.FindAction("ToggleMoveMode", throwIfNotFound: true);
        m_Session_ToggleCursors = m_Session.FindAction("ToggleCursors", throwIfNotFound: true);
        m_Session_CameraFit = m_Session.FindAction("CameraFit", throwIfNotFound: true);
        m_Session_ToggleDoorState = m_Session.FindAction("ToggleDoorState", throwIfNotFound: true);
        // The top-row digit 1, not the numpad one.
        m_Session_Airhorn = m_Session.FindAction("Airhorn", throwIfNotFound: true);
        // Bound twice: both the Home key and the H key perform it.
        m_Session_Home = m_Session.FindAction("Home", throwIfNotFound: true);
        // The top-row digit 2.
        m_Session_Confetti = m_Session.FindAction("Confetti", throwIfNotFound: true);
        // The right bracket raises the volume and the left bracket lowers it, in both schemes.
        m_Session_EnvironmentalVolumeUp = m_Session.FindAction("EnvironmentalVolumeUp", throwIfNotFound: true);
        m_Session_EnvironmentalVolumeDown = m_Session.FindAction("EnvironmentalVolumeDown", throwIfNotFound: true);
        // Ctrl+V on Windows and left Command+V on Mac. It sits in the Session map, so disabling
        // that map also stops paste.
        m_Session_PasteLink = m_Session.FindAction("PasteLink", throwIfNotFound: true);
        // F11 in both schemes, with no modifier.
        m_Session_ToggleFullscreen = m_Session.FindAction("ToggleFullscreen", throwIfNotFound: true);
        // EntitySelection
        m_EntitySelection = asset.FindActionMap("EntitySelection", throwIfNotFound: true);
        // The Delete key or Backspace, in both schemes.
        m_EntitySelection_Delete = m_EntitySelection.FindAction("Delete", throwIfNotFound: true);
        // Ctrl+C or left Command+C. Because it is in EntitySelection, it can be enabled apart from
        // the Session map's PasteLink.
        m_EntitySelection_Copy = m_EntitySelection.FindAction("Copy", throwIfNotFound: true);
        // SettingsMenu
        m_SettingsMenu = asset.FindActionMap("SettingsMenu", throwIfNotFound: true);
        // Ctrl+comma on Windows and left Command+comma on Mac.
        m_SettingsMenu_ToggleMenu = m_SettingsMenu.FindAction("ToggleMenu", throwIfNotFound: true);
    }

    /// <summary>
    /// Destroys the asset object, which takes its maps and actions with it. The fields still point
    /// at those objects, so this instance must not be used afterwards.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Reads and writes the asset-wide mask. For example, InputBinding.MaskByGroup("Mac") leaves
    /// only bindings in the Mac group active in every map, and null lifts the mask.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Enables all four maps at once; calling Enable on one of the struct wrappers turns on just
    /// that map.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Disables all four maps, including any that were enabled one by one.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // UI
    private readonly InputActionMap m_UI;
    /// <summary>
    /// Readonly fields filled in the constructor; the wrapper structs read them through m_Wrapper.
    /// </summary>
    private readonly InputAction m_UI_Submit;
    private readonly InputAction m_UI_Cancel;
    private readonly InputAction m_UI_Point;
    private readonly InputAction m_UI_Click;
    private readonly InputAction m_UI_ScrollWheel;
    private readonly InputAction m_UI_MiddleClick;
    private readonly InputAction m_UI_RightClick;
    private readonly InputAction m_UI_Tab;
    /// <summary>
    /// Holds only a reference to this instance, so copying it is cheap and every copy sees the same
    /// actions and map.
    /// </summary>
    public struct UIActions
    {
        private @TangleActions m_Wrapper;
        public UIActions(@TangleActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Submit => m_Wrapper.m_UI_Submit;
        public InputAction @Cancel => m_Wrapper.m_UI_Cancel;
        public InputAction @Point => m_Wrapper.m_UI_Point;
        public InputAction @Click => m_Wrapper.m_UI_Click;
        public InputAction @ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
        public InputAction @MiddleClick => m_Wrapper.m_UI_MiddleClick;
        public InputAction @RightClick => m_Wrapper.m_UI_RightClick;
        public InputAction @Tab => m_Wrapper.m_UI_Tab;
        /// <summary>
        /// Returns the UI map, which Enable, Disable and enabled below all act on.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        /// <summary>
        /// Enables only the UI map; the other maps keep whatever state they had.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// Reports the map's own enabled flag, which enabling the whole asset also sets.
        /// </summary>
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// Builds a new wrapper on every read; the wrappers are interchangeable because they all share
    /// this instance.
    /// </summary>
    public UIActions @UI => new UIActions(this);

    // Session
    private readonly InputActionMap m_Session;
    /// <summary>
    /// The eighteen Session actions, in the same order as in the JSON.
    /// </summary>
    private readonly InputAction m_Session_RaiseFingies;
    private readonly InputAction m_Session_ToggleMic;
    private readonly InputAction m_Session_ToggleVideo;
    private readonly InputAction m_Session_ZoomIn;
    private readonly InputAction m_Session_ZoomOut;
    private readonly InputAction m_Session_Away;
    private readonly InputAction m_Session_SetUserStatus;
    private readonly InputAction m_Session_ToggleMoveMode;
    private readonly InputAction m_Session_ToggleCursors;
    private readonly InputAction m_Session_CameraFit;
    private readonly InputAction m_Session_ToggleDoorState;
    private readonly InputAction m_Session_Airhorn;
    private readonly InputAction m_Session_Home;
    private readonly InputAction m_Session_Confetti;
    private readonly InputAction m_Session_EnvironmentalVolumeUp;
    private readonly InputAction m_Session_EnvironmentalVolumeDown;
    private readonly InputAction m_Session_PasteLink;
    private readonly InputAction m_Session_ToggleFullscreen;
    /// <summary>
    /// The same wrapper pattern as UIActions, over the Session map.
    /// </summary>
    public struct SessionActions
    {
        private @TangleActions m_Wrapper;
        public SessionActions(@TangleActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @RaiseFingies => m_Wrapper.m_Session_RaiseFingies;
        public InputAction @ToggleMic => m_Wrapper.m_Session_ToggleMic;
        public InputAction @ToggleVideo => m_Wrapper.m_Session_ToggleVideo;
        public InputAction @ZoomIn => m_Wrapper.m_Session_ZoomIn;
        public InputAction @ZoomOut => m_Wrapper.m_Session_ZoomOut;
        public InputAction @Away => m_Wrapper.m_Session_Away;
        public InputAction @SetUserStatus => m_Wrapper.m_Session_SetUserStatus;
        public InputAction @ToggleMoveMode => m_Wrapper.m_Session_ToggleMoveMode;
        public InputAction @ToggleCursors => m_Wrapper.m_Session_ToggleCursors;
        public InputAction @CameraFit => m_Wrapper.m_Session_CameraFit;
        public InputAction @ToggleDoorState => m_Wrapper.m_Session_ToggleDoorState;
        public InputAction @Airhorn => m_Wrapper.m_Session_Airhorn;
        public InputAction @Home => m_Wrapper.m_Session_Home;
        public InputAction @Confetti => m_Wrapper.m_Session_Confetti;
        public InputAction @EnvironmentalVolumeUp => m_Wrapper.m_Session_EnvironmentalVolumeUp;
        public InputAction @EnvironmentalVolumeDown => m_Wrapper.m_Session_EnvironmentalVolumeDown;
        public InputAction @PasteLink => m_Wrapper.m_Session_PasteLink;
        public InputAction @ToggleFullscreen => m_Wrapper.m_Session_ToggleFullscreen;
        /// <summary>
        /// The Session map; disabling it turns off every shortcut in it, modifier composites
        /// included.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Session; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    public SessionActions @Session => new SessionActions(this);

    // EntitySelection
    private readonly InputActionMap m_EntitySelection;
    private readonly InputAction m_EntitySelection_Delete;
    private readonly InputAction m_EntitySelection_Copy;
    /// <summary>
    /// The same wrapper pattern, over the EntitySelection map.
    /// </summary>
    public struct EntitySelectionActions
    {
        private @TangleActions m_Wrapper;
        public EntitySelectionActions(@TangleActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Delete => m_Wrapper.m_EntitySelection_Delete;
        public InputAction @Copy => m_Wrapper.m_EntitySelection_Copy;
        public InputActionMap Get() { return m_Wrapper.m_EntitySelection; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    public EntitySelectionActions @EntitySelection => new EntitySelectionActions(this);

    // SettingsMenu
    private readonly InputActionMap m_SettingsMenu;
    private readonly InputAction m_SettingsMenu_ToggleMenu;
    /// <summary>
    /// The wrapper for the one-action SettingsMenu map.
    /// </summary>
    public struct SettingsMenuActions
    {
        private @TangleActions m_Wrapper;
        public SettingsMenuActions(@TangleActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @ToggleMenu => m_Wrapper.m_SettingsMenu_ToggleMenu;
        public InputActionMap Get() { return m_Wrapper.m_SettingsMenu; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    public SettingsMenuActions @SettingsMenu => new SettingsMenuActions(this);
    /// <summary>
    /// -1 means the index hasn't been looked up yet; the first WindowsScheme read stores the index
    /// it finds.
    /// </summary>
    private int m_WindowsSchemeIndex = -1;
    public InputControlScheme WindowsScheme
    {
        get
        {
            // The lookup repeats on every read for as long as the index is still -1, which is what
            // FindControlSchemeIndex returns for a name it doesn't have.
            if (m_WindowsSchemeIndex == -1) m_WindowsSchemeIndex = asset.FindControlSchemeIndex("Windows");
            // Returns the scheme by value from the asset's list, so changes to the returned struct
            // don't reach the asset.
            return asset.controlSchemes[m_WindowsSchemeIndex];
        }
    }
}
