using System.Linq;
using Tangle;
using Tangle.App;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static ScreenSupport;

// Job 20 in an open session: the viewport, pan, zoom and focus ViewportInstaller binds, with the navigation toolbar
// SessionScreenInstaller binds, driven by the stand-in mouse over the world and the toolbar, and by shortcuts.
public class ViewportTests
{
    static readonly Vector2 At = new Vector2(500, 300); // over the world background

    static Vector2 Center => Camera.main.transform.position;

    static T Bar<T>(string field) => (T)Wiring.Get(SessionScene.Resolve<INavigationToolbar>(), field);

    [Fact]
    public void PanZoomFitAndMoveModeChangeTheView()
    {
        Launch();
        OpenSession();
        Drag(At, At + new Vector2(200, 100), Mouse.current.rightButton); // the world follows the pointer
        Until(() => Vector2.Distance(Center, new Vector2(-200, -100)) < 0.5f, "a right-button drag pans");
        Assert.Empty(Object.FindObjectsOfType<ContextMenuItemUI>()); // and, a drag, opens no context menu

        Point(At);
        Mouse.current.scroll.Simulate(new Vector2(0, 1));
        Until(() => Camera.main.orthographicSize < 540 / 1.1f + 0.5f, "a scroll zooms in");

        Click(Bar<Toggle>("moveModeToggle"));
        Assert.True(SessionScene.Resolve<ViewportSystem>().MoveMode);
        var before = Center;
        Drag(At, At + new Vector2(-100, 0), Mouse.current.leftButton);
        Until(() => Center.x > before.x + 50, "in move mode a left drag pans");

        Click(Bar<Button>("fitToViewButton")); // no selection: the whole session, here the local user's room
        var room = (RectTransform)SessionScene.Resolve<EntityGroup>().OfType<RoomEntity>().Single().transform;
        Until(() => RectTransformUtility.RectangleContainsScreenPoint(room, new Vector2(960, 540), Camera.main), "fit brings the room to the middle");
    }

    [Fact]
    public void ANavigationShortcutTogglesCursorsAndMoveMode()
    {
        Launch();
        OpenSession();
        var session = Actions.Session;
        var cursor = SessionScene.Resolve<ICursorStatesProvider>().LocalCursorState;

        Press(session.ToggleCursors);
        Assert.True(cursor.IsVisible);
        Assert.True(Bar<Toggle>("cursorToggle").isOn);

        Press(session.ToggleMoveMode); // move mode hides the cursor
        Assert.True(SessionScene.Resolve<ViewportSystem>().MoveMode);
        Assert.False(cursor.IsVisible);
        Assert.Equal((false, true), (Bar<Toggle>("cursorToggle").isOn, Bar<Toggle>("moveModeToggle").isOn));

        Press(session.ToggleCursors);
        Assert.False(SessionScene.Resolve<ViewportSystem>().MoveMode);
        Assert.Equal((true, false), (Bar<Toggle>("cursorToggle").isOn, Bar<Toggle>("moveModeToggle").isOn));
    }
}
