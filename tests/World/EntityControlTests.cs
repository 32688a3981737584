using System;
using System.IO;
using System.Linq;
using Crosstales.FB;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Entities.Controls;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;
using static ScreenSupport;

// Job 13 in the player's session with the mouse, bob a second client (who fetches each change alice's client saves
// and alerts): the EntitySystem's controls on an image: a click selects it (Selection), a drag moves it (Movement),
// hovering its edge (and only its edge) raises the resize blocker, on which a drag resizes it from the first pixel
// of movement (Resize). Then on a sticky: clicks and a box dragged around it select it, and the selection's context
// menu deletes it (job 22).
public class EntityControlTests
{
    static Vector2 At(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));

    static Bit<T>[] Seen<T>(RealtimeClient bob) where T : IBitModel => bob.Get<PersistentDataStore>().BitCache.GetBits<T>().ToArray();

    // The file the stand-in file browser hands the image tool: a 2x2 PNG.
    static void PickASquareImage()
    {
        FileBrowser.PickedFile = Path.Combine(Application.persistentDataPath, "square.png");
        File.WriteAllBytes(FileBrowser.PickedFile, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEElEQVR42mNgYPj/H4KhDAA/0gf5XBPgQgAAAABJRU5ErkJggg=="));
    }

    [Fact]
    public void AnImageIsSelectedMovedAndResizedSeenByTheOtherClientAndSaved()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        PickASquareImage();
        Assert.True(AppSupport.Wait(session.Resolve<ImageFactory>().TryCreateFromFileSelection(new Float3(-100, 50, 0), default)));
        var image = session.Resolve<EntityGroup>().OfType<ImageEntity>().Single();
        Until(() => image.Sizable != null, "the image shows");

        AppHarness.ClickAt((RawImage)Wiring.Get(image, "image"));
        Assert.True(image.Selectable.Selected);
        Drag(At(-100, 50), At(0, 0), Mouse.current.leftButton);
        Until(() => Seen<ImageBitModel>(bob).Single().data.Position.X == 0, "bob sees the image move");

        var blocker = (GameObject)Wiring.Get(session.Resolve<EntitySystem>().GetComponent<Resize>(), "resizingInputBlocker");
        Point(At(0, 0));
        Assert.False(blocker.activeSelf); // inside it a drag moves the image
        Point(At(300, 0)); // its right edge
        Assert.True(blocker.activeSelf);
        Mouse.current.leftButton.Simulate(1);
        EngineLoop.RunFrame();
        Point(At(300, 0) + new Vector2(2, 0)); // the drag begins with the first pixels of movement
        Point(At(300, 0) + new Vector2(4, 0));
        Assert.True(((RectTransform)image.transform).rect.width > 600);
        Point(At(450, 0));
        Mouse.current.leftButton.Simulate(0);
        Until(() => Seen<ImageBitModel>(bob).Single().data.Size.X == 900, "bob sees the image resized");
        var stored = Seen<ImageBitModel>(bob).Single().data;
        Assert.Equal(new[] { 0f, 0f, 900f, 900f }, new[] { stored.Position.X, stored.Position.Y, stored.Size.X, stored.Size.Y });
    }

    // A sticky placed by a click on the board stays selected when the button comes up and keeps a long text; a click
    // on the background deselects it, a later click on it and a box dragged around it select it again (a box drawn
    // over it and back off it with Control held leaves it unselected, with Shift held selected); a right click on it
    // lists Delete, which deletes it.
    [Fact]
    public void AStickyIsHitByClicksAndByABoxDraggedAroundItAndDeletedFromItsMenu()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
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
        void BoxOverItAndBack(KeyCode held)
        {
            UnityEngine.Input.SetKey(held, true);
            ScreenSupport.Point(background);
            Mouse.current.leftButton.Simulate(1);
            EngineLoop.RunFrame();
            ScreenSupport.Point(background + new Vector2(10, 10)); // the drag begins
            ScreenSupport.Point(at + new Vector2(200, 200));
            ScreenSupport.Point(background + new Vector2(50, 50));
            Mouse.current.leftButton.Simulate(0);
            EngineLoop.RunFrames(2);
            UnityEngine.Input.SetKey(held, false);
        }
        BoxOverItAndBack(KeyCode.LeftControl); // Control removes: the box leaving it brings back only what was selected
        Assert.False(sticky.Selectable.Selected);
        ScreenSupport.Drag(at - new Vector2(200, 200), at + new Vector2(200, 200), Mouse.current.leftButton);
        Assert.True(sticky.Selectable.Selected);
        BoxOverItAndBack(KeyCode.LeftShift); // Shift adds: the box leaving it keeps what was selected before
        Assert.True(sticky.Selectable.Selected);

        Until(() => Seen<StickyBitModel>(bob).Length == 1, "bob sees the sticky");
        Click(at, right: true);
        var items = ((Component)AppHarness.Get<IContextMenu>()).GetComponentsInChildren<ContextMenuItemUI>();
        Assert.Equal(new[] { "Delete" }, items.Select(i => i.GetComponentInChildren<TMP_Text>().text));
        AppHarness.ClickAt(items[0]);
        Until(() => !sticky && Seen<StickyBitModel>(bob).Length == 0, "the sticky is gone at both");
        var stored = RealtimeClient.Await(bob.Get<ITangleBackendProvider>().GetAllServerBits(bob.User.authToken, bob.Server.serverId, StickyBitModel.BitType, null, default));
        Assert.Empty(stored.AsT0);
    }

    // Two images placed with the image tool, one lying over the other: a double-click on it selects the one under it too.
    [Fact]
    public void ADoubleClickOnAnImageSelectsTheImageItOverlaps()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        PickASquareImage();
        var images = session.Resolve<EntityGroup>().OfType<ImageEntity>();
        foreach (var x in new[] { -100f, 0f })
        {
            int placed = images.Count();
            ScreenSupport.Click(Object.FindObjectOfType<ImageToolItem>()); // arms the tool
            ScreenSupport.Click(At(x, 50));
            Until(() => images.Count() == placed + 1 && images.All(i => i.Sizable != null), "an image shows");
        }
        ScreenSupport.Click(At(-1000, 50)); // the background
        Assert.DoesNotContain(images, i => i.Selectable.Selected);

        ScreenSupport.Click(At(-50, 50));
        Assert.Single(images, i => i.Selectable.Selected);
        ScreenSupport.Click(At(-50, 50));
        Assert.All(images, i => Assert.True(i.Selectable.Selected));
    }
}
