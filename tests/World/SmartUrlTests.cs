using System.Linq;
using System.Text;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static WorldClient;

// Job 9 in the player's session (alice) with bob as a second client, by the stand-in mouse and typing: the smart-URL
// tool places its field, which after an empty Enter takes the keyboard again when clicked; the link typed there
// becomes a link bit, unfurled by the backend from the page's og: tags, shown as a card with the page's title and
// icon (through the texture cache, centred) beside its texts. A left click on the card opens its address; a right
// click selects it, shows its edit and delete buttons and lists its menu. From its edit button: the title, hovered
// (its border shows) and clicked, is typed into twice, the second time left by a click on the address; an emptied
// address is not taken (its field holds it again), a new one is; no click in the edit opens the address. The Green
// toggle colours the card. Bob gets each change; after the edit a left click opens the address again, and in a new
// session the card shows its colour.
public class SmartUrlTests
{
    const string Page = "<html><head><meta property=\"og:title\" content=\"Team plan\"><meta property=\"og:image\" content=\"/icon.png\"></head></html>";

    [Fact]
    public void ALinkTypedIntoTheToolsFieldIsUnfurledShownAndEditedByTheMouse()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var site = Site();
        GUIUtility.systemCopyBuffer = "";
        Application.openedUrls.Clear();
        var at = new Vector2(600, 700);
        AppHarness.ClickAt(Object.FindObjectOfType<SmartUrlToolItem>()); // arms the tool
        ScreenSupport.Click(at);
        var field = Object.FindObjectOfType<SmartUrlInputField>().InputField;
        field.TypeText("\n"); // nothing to take: the field stays, without the keyboard
        AppHarness.ClickAt(field);
        field.TypeText(site + "plan\n");
        var bits = bob.Get<PersistentDataStore>().BitCache;
        SmartUrlBitModel Seen() => bits.GetBits<SmartUrlBitModel>().SingleOrDefault()?.data;
        Frames.Until(() => Card(session) is { } shown && Title(shown) == "Team plan" && ((Image)Wiring.Get(shown, "icon")).sprite?.texture.width == 200, "the card shows the page's title and icon");
        Frames.Until(() => Seen()?.Url == site + "plan", "bob sees the link");
        var card = Card(session);
        var icon = (Image)Wiring.Get(card, "icon");
        Assert.Equal(icon.sprite.rect.size / 2, icon.sprite.pivot); // its picture is centred on it
        Assert.True(Shown(card, icon) > 0);
        Assert.All(new[] { "title", "link" }, text => Assert.True(Area(icon.transform).max.x <= Area(Part(card, text)).min.x)); // left of its texts
        var colours = ((Component)Wiring.Get(card.SmartUrlEditUI, "editEntityColorUI")).gameObject;
        Assert.False(colours.activeSelf); // its colour picker shows only while it is edited
        var buttons = Part(card, "hoverButtonContainer").gameObject;
        AppHarness.ClickAt(card);
        Assert.Equal(new[] { site + "plan" }, Application.openedUrls);
        Assert.False(buttons.activeSelf || Selected(card));

        Assert.Equal(new[] { "Open link", "Edit link", "Delete" }, Menu(card, "Open link"));
        Assert.True(Selected(card) && Part(card, "deleteButton").gameObject.activeInHierarchy);
        Assert.Equal(2, Application.openedUrls.Count); // its first item opens the address too
        AppHarness.ClickAt(Part(card, "editButton"));
        Assert.True(colours.activeSelf);
        var title = (EditSmartUrlContent)Wiring.Get(card.SmartUrlEditUI, "editTitleUI");
        AppHarness.PointAt(Hover(title));
        Assert.True(((Image)Wiring.Get(title, "hoverBorderImage")).enabled);
        AppHarness.ClickAt(Hover(title));
        ((TMP_InputField)Wiring.Get(title, "inputField")).TypeText(" draft\n");
        Frames.Until(() => Seen().Title == "Team plan draft", "bob sees the new title");
        AppHarness.ClickAt(Hover(title));
        ((TMP_InputField)Wiring.Get(title, "inputField")).TypeText(" v2");
        var address = (EditSmartUrlContent)Wiring.Get(card.SmartUrlEditUI, "editUrlLinkUI");
        AppHarness.ClickAt(Hover(address)); // leaving the title counts as submitting it
        Frames.Until(() => Seen().Title == "Team plan draft v2", "bob sees the title left by a click");
        var typed = (TMP_InputField)Wiring.Get(address, "inputField");
        typed.TypeText(new string('\b', typed.text.Length) + "\n");
        Assert.Equal(site + "plan", card.GetComponentInParent<SmartUrlEntity>().Bit.data.Url); // an empty address is not taken
        Assert.Equal(site + "plan", typed.text); // and the field holds it again
        AppHarness.ClickAt(Hover(address));
        typed.TypeText(new string('\b', typed.text.Length) + site + "next\n");
        Frames.Until(() => Seen().Url == site + "next", "bob sees the new address");
        Assert.Equal(2, Application.openedUrls.Count);

        Frames.Until(() => card.GetComponent<CanvasGroup>().blocksRaycasts && !card.GetComponentInParent<SmartUrlEntity>().GetComponentInChildren<SmartUrlLoader>().GetComponent<CanvasGroup>().blocksRaycasts, "the card shows again, its loader gone");
        Menu(card, "Edit link");
        AppHarness.ClickAt((Toggle)Wiring.Get(colours.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Green"), "toggle"));
        Frames.Until(() => Seen().Color.AsColor() == new Color(0, 1, 0), "bob gets the colour");
        Assert.True(Shown(card, Background(card)) > 0.5f);
        ScreenSupport.Click(at - new Vector2(500, 0)); // the board ends the edit
        Assert.False(card.SmartUrlEditUI.InEditMode || buttons.activeSelf);
        AppHarness.ClickAt(card);
        Assert.Equal(site + "next", Application.openedUrls.Last());

        AppHarness.Boot(restart: true);
        var again = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        Frames.Until(() => Card(again) is { } shown && Background(shown).color == new Color(0, 1, 0) && Shown(shown, Background(shown)) > 0.5f, "the card shows its colour in a new session");
    }

    // A link straight to a picture, and a page whose address names one, each make an image card that stays, its picture
    // over it; its edges resize it. A clip's link makes a video card: a right click selects it, its play button plays
    // the clip in the preview, a click on the preview pauses it. A selected card's delete button deletes it.
    [Fact]
    public void PictureAndClipLinksShowAsImageAndVideoCardsAndACardsDeleteButtonDeletesIt()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var site = Site();
        Application.openedUrls.Clear();
        var links = new[] { site + "banner.png", site + "png-page", site + "media.giphy.com/media/wave/200-downsized.gif" };
        for (int i = 0; i < links.Length; i++)
        {
            AppHarness.ClickAt(Object.FindObjectOfType<SmartUrlToolItem>());
            ScreenSupport.Click(new Vector2(300 + 400 * i, 700));
            Object.FindObjectOfType<SmartUrlInputField>().InputField.TypeText(links[i] + "\n");
        }
        SmartUrlUI Of(string link) => session.Resolve<EntityGroup>().OfType<SmartUrlEntity>().SingleOrDefault(e => e.Bit.data.Url == link)?.GetComponentInChildren<SmartUrlUI>();
        Frames.Until(() => links.All(l => Of(l) is { } card && card.GetComponent<CanvasGroup>().alpha == 1), "the cards show");
        EngineLoop.RunFrames(5);
        var pictures = links.Take(2).Select(Of).Cast<SmartUrlImage>().ToArray();
        foreach (var picture in pictures) Assert.True(Shown(picture, (Image)Wiring.Get(picture, "_urlImage")) > 0.5f);
        Frames.Until(() => bob.Get<PersistentDataStore>().BitCache.GetBits<SmartUrlBitModel>().Count() == 3, "bob holds the cards");
        var edge = pictures[0].transform.TransformPoint(new Vector3(((RectTransform)pictures[0].transform).rect.max.x, 0));
        var width = ((RectTransform)pictures[0].transform).rect.width;
        Menu(pictures[0], "Edit link"); // selects it: a selected card's edges resize it
        var from = (Vector2)Camera.main.WorldToScreenPoint(edge);
        ScreenSupport.Point(from);
        Mouse.current.leftButton.Simulate(1);
        foreach (var step in new[] { 2, 4, 60 }) ScreenSupport.Point(from + new Vector2(step, 0)); // it begins with the first pixels
        Mouse.current.leftButton.Simulate(0);
        Assert.True(((RectTransform)pictures[0].transform).rect.width > width);

        var video = (SmartUrlVideo)Of(links[2]);
        Assert.Equal("Open link", Menu(video, "Open link", new Vector2(30, -30))[0]); // off its play button
        Assert.True(Selected(video));
        Assert.Equal(new[] { links[2] }, Application.openedUrls);
        var player = (VideoPlayer)Wiring.Get(video, "videoPlayer");
        var play = (CanvasGroup)Wiring.Get(video, "playButtonCanvasGroup");
        AppHarness.ClickAt(play);
        Assert.Same(player.targetTexture, ((RawImage)Wiring.Get(video, "videoPreviewImage")).texture);
        Assert.Equal((1f, 0f, 1f), (player.playbackSpeed, play.alpha, video.GetComponent<CanvasGroup>().alpha));
        AppHarness.ClickAt((RawImage)Wiring.Get(video, "videoPreviewImage"));
        Assert.False(player.isPlaying);
        Assert.Equal(1, play.alpha);
        Assert.Single(Application.openedUrls);

        Menu(pictures[1]);
        AppHarness.ClickAt(Part(pictures[1], "deleteButton"));
        Frames.Until(() => !pictures[1] && bob.Get<PersistentDataStore>().BitCache.GetBits<SmartUrlBitModel>().Count() == 2, "the card is gone at both");
        var stored = RealtimeClient.Await(bob.Get<ITangleBackendProvider>().GetAllServerBits(bob.User.authToken, bob.Server.serverId, SmartUrlBitModel.BitType, null, default));
        Assert.Equal(2, stored.AsT0.Count);
    }

    // Serves the page (at any address but a picture's) and its picture, 200x100.
    static System.Uri Site() => LoopbackServer.Start(context => Respond(context, context.Request.Url.AbsolutePath.EndsWith(".png") ? ("image/png", System.Convert.FromBase64String(Picture)) : ("text/html", Encoding.UTF8.GetBytes(Page))));
    const string Picture = "iVBORw0KGgoAAAANSUhEUgAAAMgAAABkCAIAAABM5OhcAAAAzElEQVR42u3SMQ0AAAgEsZeGNKQhDRMMDE2q4HKpHjgXCTAWxsJYYCyMhbHAWBgLY4GxMBbGAmNhLIwFxsJYGAuMhbEwFhgLY2EsMBbGwlhgLIyFscBYGAtjgbEwFsYCY2EsjAXGwlgYC4yFsTAWGAtjYSwwFsbCWGAsjIWxwFgYC2OBsTAWxgJjYSyMBcbCWBgLjIWxMBYYC2NhLDAWxsJYYCyMhbHAWBgLY4GxMBbGAmNhLIyFsVTAWBgLY4GxMBbGAmNhLIwFxuK3BWi4NtwwvEDyAAAAAElFTkSuQmCC";

    static SmartUrlLink Card(Zenject.DiContainer session) => session.Resolve<EntityGroup>().OfType<SmartUrlEntity>().SingleOrDefault()?.GetComponentInChildren<SmartUrlLink>();
    static string Title(SmartUrlUI card) => ((TextMeshProUGUI)Wiring.Get(card, "title")).text;
    static Image Background(SmartUrlUI card) => card.transform.Find("Background").GetComponent<Image>();
    static Transform Hover(EditSmartUrlContent editor) => ((GameObject)Wiring.Get(editor, "hoverContainer")).transform;
    static Transform Part(SmartUrlUI card, string field) => Wiring.Get(card, field) is GameObject go ? go.transform : ((Component)Wiring.Get(card, field)).transform;
    static bool Selected(SmartUrlUI card) => card.GetComponentInParent<SmartUrlEntity>().Selectable.Selected;

    // Its rect in the world.
    static Rect Area(Transform part)
    {
        var corners = new Vector3[4];
        ((RectTransform)part).GetWorldCorners(corners);
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    // The share of 7x7 points over the card at which the graphic is the top-most image drawn: the world canvas draws in
    // hierarchy order, each image a solid quad (a clear one, or one in a hidden group, shows nothing; texts are glyphs).
    static float Shown(SmartUrlUI card, Graphic graphic)
    {
        var drawn = card.GetComponentInParent<Canvas>().rootCanvas.GetComponentsInChildren<Graphic>()
            .Where(g => g.enabled && !(g is TMP_Text) && g.color.a > 0 && g.GetComponentsInParent<CanvasGroup>().All(c => c.alpha > 0)).ToArray();
        var area = Area(card.transform);
        var points = from x in Enumerable.Range(0, 7) from y in Enumerable.Range(0, 7)
            select (Vector2)Camera.main.WorldToScreenPoint(area.min + new Vector2(area.width * (x + 0.5f), area.height * (y + 0.5f)) / 7);
        return points.Count(p => drawn.LastOrDefault(g => RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, p, Camera.main)) == graphic) / 49f;
    }

    // The card's right-click menu (at its centre, or off it by the offset), its items' texts; with an item's text,
    // clicks that item.
    static string[] Menu(SmartUrlUI card, string item = null, Vector2 offset = default)
    {
        ScreenSupport.Click(ScreenSupport.ScreenOf(card) + offset, right: true);
        var items = ((Component)AppHarness.Get<IContextMenu>()).GetComponentsInChildren<ContextMenuItemUI>();
        var texts = items.Select(i => i.GetComponentInChildren<TMP_Text>().text).ToArray();
        if (item != null) AppHarness.ClickAt(items[System.Array.IndexOf(texts, item)]);
        return texts;
    }
}
