using System.Linq;
using Tangle;
using Tangle.App;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static ScreenSupport;

// Job 22 in an open session: the App scene's context menu and tooltip (UnityAppViewInstaller binds their UIs, their
// input components read the scene's UI input module), the world background's menu items and the session screen's
// tools, with the stand-in mouse.
public class ContextMenuTooltipsToolsTests
{
    static readonly Vector2 At = new Vector2(200, 300); // over the world background, left of the room the view frames

    // The stickies stored in the backend, by position.
    static Float3[] Stickies()
    {
        var bits = AppScene.Resolve<ITangleBackendProvider>().GetAllServerBits(User.authToken, 1, StickyBitModel.BitType, null, default);
        Until(() => bits.IsCompleted, "the bits load");
        return bits.Result.AsT0.Select(b => b.data["position"].ToObject<Float3>()).ToArray();
    }

    static Float3 WorldOf(Vector2 screen)
    {
        var world = Camera.main.ScreenToWorldPoint(screen);
        return new Float3(world.x, world.y, 0);
    }

    [Fact]
    public void ARightClickOnTheBackgroundListsTheItemsAndCreateStickyCreatesOne()
    {
        Launch();
        OpenSession();
        var labels = new[] { "Create sticky", "Upload image", "Create room", "Create link", "Zoom in", "Zoom out" };

        Click(At, right: true);
        var menu = (ContextMenuUI)AppScene.Resolve<IContextMenu>();
        var items = menu.GetComponentsInChildren<ContextMenuItemUI>();
        Assert.Equal(labels, items.Select(i => i.GetComponentInChildren<TMP_Text>().text));
        Assert.Empty(Stickies());

        Click(items[0]);
        Until(() => Stickies().Length == 1, "a sticky is stored");
        Assert.Equal(WorldOf(At), Stickies()[0]);
        Assert.Empty(menu.GetComponentsInChildren<ContextMenuItemUI>()); // the menu closes
    }

    [Fact]
    public void HoveringAToolShowsItsTooltipAfterTheRestTime()
    {
        Launch();
        OpenSession();
        var tooltip = (TooltipUI)AppScene.Resolve<ITooltip>();
        var tool = Object.FindObjectOfType<StickyToolItem>();
        Point(ScreenOf(tool));
        Time.Skip(0.3f);
        EngineLoop.RunFrames(2);
        Assert.False(tooltip.gameObject.activeSelf); // still resting
        Time.Skip(0.3f);
        Until(() => tooltip.gameObject.activeSelf, "the tooltip shows");
        Assert.Equal("Sticky note", tooltip.GetComponentInChildren<TMP_Text>().text);

        Point(At);
        Assert.False(tooltip.gameObject.activeSelf);
    }

    [Fact]
    public void AToolDraggedOntoTheCanvasCreatesItsEntity()
    {
        Launch();
        OpenSession();
        var tool = Object.FindObjectOfType<StickyToolItem>();
        Drag(ScreenOf(tool), ScreenOf(tool) + new Vector2(0, 20), Mouse.current.leftButton); // dropped back on the palette
        Assert.Empty(Stickies());
        Drag(ScreenOf(tool), At, Mouse.current.leftButton);
        Until(() => Stickies().Length == 1, "a sticky is stored where the tool was dropped");
        Assert.Equal(WorldOf(At), Stickies()[0]);
        Until(() => SessionScene.Resolve<EntityGroup>().OfType<StickyEntity>().Any(), "its entity shows");
    }
}
