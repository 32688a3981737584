using System;
using System.IO;
using System.Linq;
using Crosstales.FB;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Entities.Controls;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;
using static WorldClient;

// Job 13: the EntitySystem's controls on an image, driven as the event system drives them: a click selects it
// (Selection), a drag moves it (Movement; the second client sees it move through the movement provider), and
// hovering its edge (and only its edge, wherever the edge has moved) raises the resize blocker, on which a drag
// resizes it (Resize); both are saved. Then the controls on a sticky with the mouse in the player's session.
public class EntityControlTests
{
    [Fact]
    public void AnImageIsSelectedMovedAndResizedSeenByTheOtherClientAndSaved()
    {
        Reset();
        var alice = Join("alice");
        var bob = Join("bob");
        FileBrowser.PickedFile = Path.Combine(Application.persistentDataPath, "square.png");
        File.WriteAllBytes(FileBrowser.PickedFile, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEElEQVR42mNgYPj/H4KhDAA/0gf5XBPgQgAAAABJRU5ErkJggg=="));
        Assert.True(AppSupport.Wait(alice.Get<ImageFactory>().TryCreateFromFileSelection(new Float3(0, 0, 0), default)));
        var image = alice.Entities.OfType<ImageEntity>().Single();
        Until(() => image.Sizable != null && bob.Entities.OfType<ImageEntity>().Any(), "the image shows at both");
        var seen = bob.Entities.OfType<ImageEntity>().Single();
        var picture = ((RawImage)Wiring.Get(image, "image")).gameObject;

        ExecuteEvents.ExecuteHierarchy(picture, Pointer(picture, Vector3.zero), ExecuteEvents.pointerClickHandler);
        Assert.True(image.Selectable.Selected);

        Drag(picture, Vector3.zero, new Vector3(200, 100, 0));
        Until(() => seen.transform.position == new Vector3(200, 100, 0), "bob sees the image move");

        var blocker = (GameObject)Wiring.Get(alice.Get<EntitySystem>().GetComponent<Resize>(), "resizingInputBlocker");
        bool Hover(float x)
        {
            Mouse.current.position.Simulate(Camera.main.WorldToScreenPoint(new Vector3(x, 100, 0)));
            EngineLoop.RunFrame();
            return blocker.activeSelf;
        }
        Assert.True(Hover(500)); // the right edge
        Drag(blocker, new Vector3(500, 100, 0), new Vector3(650, 100, 0));
        Until(() => ((RectTransform)seen.transform).rect.size == new Vector2(900, 900), "bob sees the image resized");
        Assert.True(Hover(650)); // the edge is where the image now ends
        Assert.False(Hover(200)); // and inside it a drag moves the image

        var stored = Await(alice.App.Resolve<ITangleBackendProvider>().GetAllServerBits(alice.User.authToken, alice.Server.serverId, "image", null, default)).AsT0.Single().data;
        Assert.Equal(new[] { 200f, 100f, 900f, 900f }, new[] { stored["position"]["X"], stored["position"]["Y"], stored["size"]["X"], stored["size"]["Y"] }.Select(v => (float)v));
    }

    // In the player's session with the mouse: a sticky placed by a click on the board stays selected when the
    // button comes up and keeps a long text; a click on the background deselects it, a later click on it and a
    // box dragged around it select it again.
    [Fact]
    public void AStickyIsHitByClicksAndByABoxDraggedAroundIt()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var at = new Vector2(600, 700);
        var background = at - new Vector2(500, 0); // left of the room the view frames
        ScreenSupport.Click(Object.FindObjectOfType<StickyToolItem>()); // arms the tool
        ScreenSupport.Point(at);
        Mouse.current.leftButton.Simulate(1);
        Until(() => session.Resolve<EntityGroup>().OfType<StickyEntity>().Any(), "the sticky is placed");
        var sticky = session.Resolve<EntityGroup>().OfType<StickyEntity>().Single();
        Until(() => sticky.IsEditingText, "it opens for typing");
        Mouse.current.leftButton.Simulate(0);
        EngineLoop.RunFrames(2);
        Assert.True(sticky.Selectable.Selected);

        sticky.GetComponentInChildren<TMP_InputField>().TypeText("Ship the Q3 roadmap by Friday");
        ScreenSupport.Click(background);
        Assert.False(sticky.Selectable.Selected);
        Assert.Equal("Ship the Q3 roadmap by Friday", sticky.Bit.data.Text);

        ScreenSupport.Click(at);
        Assert.True(sticky.Selectable.Selected);
        ScreenSupport.Click(background);
        Assert.False(sticky.Selectable.Selected);
        ScreenSupport.Drag(at - new Vector2(200, 200), at + new Vector2(200, 200), Mouse.current.leftButton);
        Assert.True(sticky.Selectable.Selected);
    }

    static void Drag(GameObject target, Vector3 from, Vector3 to)
    {
        var drag = Pointer(target, from);
        ExecuteEvents.ExecuteHierarchy(target, drag, ExecuteEvents.initializePotentialDrag);
        ExecuteEvents.ExecuteHierarchy(target, drag, ExecuteEvents.beginDragHandler);
        drag.position = Camera.main.WorldToScreenPoint(to);
        ExecuteEvents.ExecuteHierarchy(target, drag, ExecuteEvents.dragHandler);
        EngineLoop.RunFrames(2); // the drag lasts a few frames
        ExecuteEvents.ExecuteHierarchy(target, drag, ExecuteEvents.endDragHandler);
    }
}
