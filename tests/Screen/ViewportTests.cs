using System.Linq;
using Tangle;
using Tangle.App;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;
using static ScreenSupport;

// Job 20 in an open session: the viewport, pan, zoom and focus ViewportInstaller binds, with the navigation toolbar
// SessionScreenInstaller binds, driven by the stand-in mouse over the world and the toolbar, and by shortcuts.
public class ViewportTests
{
    static readonly Vector2 At = new Vector2(200, 300); // over the world background, left of the room the view frames

    static Vector2 Center => Camera.main.transform.position;

    static T Bar<T>(string field) => (T)Wiring.Get(SessionScene.Resolve<INavigationToolbar>(), field);

    static RectTransform Room(uint id) => (RectTransform)SessionScene.Resolve<EntityGroup>().OfType<RoomEntity>().Single(r => r.Bit.bitId == id).transform;

    static bool Framed(RectTransform room) => RectTransformUtility.RectangleContainsScreenPoint(room, new Vector2(960, 540), Camera.main);

    [Fact]
    public void PanZoomFitAndMoveModeChangeTheViewWhichFramesTheUsersRoomAtStartAndOnEachChange()
    {
        Launch();
        OpenSession();
        var rooms = SessionScene.Resolve<RoomOperations>();
        var lobby = Room(rooms.GetLocalUserHomeroomOrLobby().bitId);
        Assert.True(Framed(lobby)); // the session opens on the user's room, here the lobby

        var start = Center;
        var scale = 2 * Camera.main.orthographicSize / Screen.height;
        Drag(At, At + new Vector2(200, 100), Mouse.current.rightButton); // the world follows the pointer
        Until(() => Vector2.Distance(Center, start - new Vector2(200, 100) * scale) < 0.5f, "a right-button drag pans");
        Assert.Empty(Object.FindObjectsOfType<ContextMenuItemUI>()); // and, a drag, opens no context menu

        var size = Camera.main.orthographicSize;
        var inRoom = (Vector2)Camera.main.WorldToScreenPoint(lobby.position) + new Vector2(300, -200); // clear of its panels
        Point(inRoom);
        Assert.True(Object.FindObjectOfType<InputSystemUIInputModule>().GetLastRaycastResult(0).gameObject.transform.IsChildOf(lobby));
        Mouse.current.scroll.Simulate(new Vector2(0, 1));
        Until(() => Camera.main.orthographicSize < size / 1.1f + 0.5f, "a scroll over the room zooms in");

        Click(Bar<Toggle>("moveModeToggle"));
        Assert.True(SessionScene.Resolve<ViewportSystem>().MoveMode);
        var before = Center;
        scale = 2 * Camera.main.orthographicSize / Screen.height;
        Drag(inRoom, inRoom + new Vector2(-100, 0), Mouse.current.leftButton);
        Until(() => Center.x > before.x + 50 * scale, "in move mode a left drag over the room pans");

        Click(Bar<Button>("fitToViewButton")); // no selection: the whole session, here the local user's room
        Until(() => Framed(lobby), "fit brings the room to the middle");

        var own = (RoomEntity)AppSupport.Wait(SessionScene.Resolve<RoomFactory>().Create(new Float3(4000, 0, 0), default)); // her home room
        Click(Bar<Button>("returnHomeButton"));
        Until(() => Framed((RectTransform)own.transform) && !Framed(lobby), "the view follows the user home");
        rooms.TryJoinRoom(lobby.GetComponent<RoomEntity>().Bit.bitId, default);
        Until(() => Framed(lobby), "and into another room");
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
