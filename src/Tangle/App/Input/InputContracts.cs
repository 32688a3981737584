/*
 * Declares the input contracts. A focus manager hands input focus to IFocusable objects and tells
 * them through OnInputFocusChanged. An IInputSystem exposes ITangleActions, which groups actions
 * into maps for UI, session, entity selection and the settings menu. Each map can be enabled or
 * disabled as a whole. Each action reports its Started, Canceled and Performed phases as events
 * and reads its current value as a struct type. Actions, maps and the action set are all
 * disposable, and Teardown ends the input system.
 */
using System;

namespace Tangle.App.Input
{
    /// <summary>
    /// Keeps the focusables that asked for input focus as a stack: the newest one holds focus
    /// until it is released, then the one before it gets focus back.
    /// </summary>
    public interface IFocusManager : IDisposable
    {
        IFocusable CurrentFocusable { get; }
        event Action CurrentFocusChanged;

        /// <summary>
        /// Pushes the focusable onto the stack described above, taking focus from the one that held
        /// it.
        /// </summary>
        void GetInputFocus(IFocusable focusable);
        /// <summary>
        /// Pops this focusable so that the one beneath it regains focus.
        /// </summary>
        void ReleaseInputFocus(IFocusable focusable);
        bool ContainsFocusable(IFocusable focusable);
    }

    public interface IFocusable
    {
        /// <summary>
        /// Mirrors the last value passed to OnInputFocusChanged.
        /// </summary>
        bool IsInputFocused { get; }
        event Action<bool> FocusChanged;

        /// <summary>Called by the focus manager when this gains (true) or loses (false) focus.</summary>
        void OnInputFocusChanged(bool gainedFocus);
    }

    public interface IInputSystem
    {
        ITangleActions TangleActions { get; }
        void Teardown();
    }

    /// <summary>The app's input actions, by action map.</summary>
    public interface ITangleActions : IDisposable
    {
        ITangleUIActions UI { get; }
        ITangleSessionActions Session { get; }
        ITangleEntitySelectionActions EntitySelection { get; }
        ITangleSettingsMenuActions SettingsMenuActions { get; }
    }

    public interface ITangleInputAction : IDisposable
    {
        event Action Started;
        event Action Canceled;
        event Action Performed;

        /// <summary>
        /// TValue must be a value type, such as the vector or float an action produces.
        /// </summary>
        TValue ReadValue<TValue>() where TValue : struct;
    }

    public interface ITangleActionMap : IDisposable
    {
        /// <summary>
        /// Reports whether the whole map is currently enabled; Enable and Disable switch every
        /// action in the map together.
        /// </summary>
        bool enabled { get; }
        string GetName();
        void Enable();
        void Disable();
    }

    public interface ITangleUIActions : ITangleActionMap
    {
        ITangleInputAction Submit { get; }
        ITangleInputAction Cancel { get; }
        ITangleInputAction Point { get; }
        ITangleInputAction Click { get; }
        ITangleInputAction ScrollWheel { get; }
        ITangleInputAction MiddleClick { get; }
        ITangleInputAction RightClick { get; }
        ITangleInputAction Tab { get; }
    }

    public interface ITangleSessionActions : ITangleActionMap
    {
        ITangleInputAction RaiseFingies { get; }
        ITangleInputAction ToggleMic { get; }
        ITangleInputAction ToggleVideo { get; }
        ITangleInputAction ZoomIn { get; }
        ITangleInputAction ZoomOut { get; }
        ITangleInputAction Away { get; }
        ITangleInputAction SetUserStatus { get; }
        ITangleInputAction ToggleMoveMode { get; }
        ITangleInputAction ToggleCursors { get; }
        ITangleInputAction CameraFit { get; }
        ITangleInputAction ToggleDoorState { get; }
        ITangleInputAction Airhorn { get; }
        ITangleInputAction Home { get; }
        ITangleInputAction Confetti { get; }
        ITangleInputAction EnvironmentalVolumeUp { get; }
        ITangleInputAction EnvironmentalVolumeDown { get; }
        ITangleInputAction PasteLink { get; }
        ITangleInputAction ToggleFullScreen { get; }
    }

    public interface ITangleEntitySelectionActions : ITangleActionMap
    {
        ITangleInputAction Delete { get; }
        ITangleInputAction Copy { get; }
    }

    public interface ITangleSettingsMenuActions : ITangleActionMap
    {
        ITangleInputAction ToggleSettingsMenu { get; }
    }
}
