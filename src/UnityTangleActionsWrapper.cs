/*
 * Adapts a TangleActions input object to ITangleActions by wrapping each of its four action groups
 * in a Unity wrapper, built once in the constructor. Dispose releases those wrappers and then the
 * TangleActions itself.
 */
using System;
using Tangle.App.Input;
using Tangle.App.Services.Input;

// Wrapper class that implements ITangleActions
public class UnityTangleActionsWrapper : ITangleActions, IDisposable
{
    private readonly TangleActions _tangleActions;

    public ITangleUIActions UI { get; }
    public ITangleSessionActions Session { get; }
    public ITangleEntitySelectionActions EntitySelection { get; }
    public ITangleSettingsMenuActions SettingsMenuActions { get; }

    public UnityTangleActionsWrapper(TangleActions tangleActions)
    {
        _tangleActions = tangleActions;
        UI = new UnityUIActionsWrapper(_tangleActions.UI);
        Session = new UnitySessionActionsWrapper(_tangleActions.Session);
        EntitySelection = new UnityEntitySelectionActionsWrapper(_tangleActions.EntitySelection);
        // The property is named SettingsMenuActions, but it wraps the SettingsMenu group.
        SettingsMenuActions = new UnitySettingsMenuActionsWrapper(_tangleActions.SettingsMenu);
    }

    public void Dispose()
    {
        ((IDisposable)UI)?.Dispose();
        ((IDisposable)Session)?.Dispose();
        ((IDisposable)EntitySelection)?.Dispose();
        ((IDisposable)SettingsMenuActions)?.Dispose();
        // Disposed last, after the wrappers built over its groups.
        _tangleActions?.Dispose();
    }
}
