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
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 9 in the player's session (alice) with bob as a second client, by the stand-in mouse and typing: the smart-URL
// tool places its field, which after an empty Enter takes the keyboard again when clicked; the link typed there
// becomes a link bit, unfurled by the backend from the page's og: tags, shown as a card with the page's title and
// icon (through the texture cache). From the card's "Edit link": the title, hovered (its border shows) and clicked,
// is typed into twice, the second time left by a click on the address; an emptied address is not taken, a new one
// is; the Green toggle colours the card. Bob gets each change; after the edit a click at the card's centre selects
// it, and in a new session the card shows its colour again.
public class SmartUrlTests
{
    const string Page = "<html><head><meta property=\"og:title\" content=\"Team plan\"><meta property=\"og:image\" content=\"/icon.png\"></head></html>";

    [Fact]
    public void ALinkTypedIntoTheToolsFieldIsUnfurledShownAndEditedByTheMouse()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var site = LoopbackServer.Start(context => Respond(context, context.Request.Url.AbsolutePath == "/icon.png" ? ("image/png", Png) : ("text/html", Encoding.UTF8.GetBytes(Page))));
        GUIUtility.systemCopyBuffer = "";
        var at = new Vector2(600, 700);
        AppHarness.ClickAt(Object.FindObjectOfType<SmartUrlToolItem>()); // arms the tool
        ScreenSupport.Click(at);
        var field = Object.FindObjectOfType<SmartUrlInputField>().InputField;
        field.TypeText("\n"); // nothing to take: the field stays, without the keyboard
        AppHarness.ClickAt(field);
        field.TypeText(site + "plan\n");
        var bits = bob.Get<PersistentDataStore>().BitCache;
        SmartUrlBitModel Seen() => bits.GetBits<SmartUrlBitModel>().SingleOrDefault()?.data;
        Frames.Until(() => Card(session) is { } shown && Title(shown) == "Team plan" && ((Image)Wiring.Get(shown, "icon")).sprite?.texture.width == 4, "the card shows the page's title and icon");
        Frames.Until(() => Seen()?.Url == site + "plan", "bob sees the link");
        var card = Card(session);
        var colours = ((Component)Wiring.Get(card.SmartUrlEditUI, "editEntityColorUI")).gameObject;
        Assert.False(colours.activeSelf); // its colour picker shows only while it is edited

        Menu(card, "Edit link");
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
        AppHarness.ClickAt(Hover(address));
        typed.TypeText(site + "next\n");
        Frames.Until(() => Seen().Url == site + "next", "bob sees the new address");

        Frames.Until(() => card.GetComponent<CanvasGroup>().blocksRaycasts, "the card shows again");
        Menu(card, "Edit link");
        AppHarness.ClickAt((Toggle)Wiring.Get(colours.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Green"), "toggle"));
        Frames.Until(() => Seen().Color.AsColor() == new Color(0, 1, 0), "bob gets the colour");
        Assert.Equal(new Color(0, 1, 0), Background(card));
        ScreenSupport.Click(at - new Vector2(500, 0)); // the board ends the edit
        Assert.False(card.SmartUrlEditUI.InEditMode);
        AppHarness.ClickAt(card);
        Assert.True(card.GetComponentInParent<SmartUrlEntity>().Selectable.Selected);
        Assert.Contains("Delete", Menu(card));

        AppHarness.Boot(restart: true);
        var again = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        Frames.Until(() => Card(again) is { } shown && Background(shown) == new Color(0, 1, 0), "the card shows its colour in a new session");
    }

    static SmartUrlLink Card(Zenject.DiContainer session) => session.Resolve<EntityGroup>().OfType<SmartUrlEntity>().SingleOrDefault()?.GetComponentInChildren<SmartUrlLink>();
    static string Title(SmartUrlUI card) => ((TextMeshProUGUI)Wiring.Get(card, "title")).text;
    static Color Background(SmartUrlUI card) => card.transform.Find("Background").GetComponent<Image>().color;
    static Transform Hover(EditSmartUrlContent editor) => ((GameObject)Wiring.Get(editor, "hoverContainer")).transform;

    // The card's right-click menu, its items' texts; with an item's text, clicks that item.
    static string[] Menu(SmartUrlUI card, string item = null)
    {
        ScreenSupport.Click(ScreenSupport.ScreenOf(card), right: true);
        var items = ((Component)AppHarness.Get<IContextMenu>()).GetComponentsInChildren<ContextMenuItemUI>();
        var texts = items.Select(i => i.GetComponentInChildren<TMP_Text>().text).ToArray();
        if (item != null) AppHarness.ClickAt(items[System.Array.IndexOf(texts, item)]);
        return texts;
    }
}
