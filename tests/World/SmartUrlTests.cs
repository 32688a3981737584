using System.Linq;
using System.Text;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 9: a link pasted into SmartUrlFactory's input field (as SmartUrlToolItem opens it) becomes a link bit,
// unfurled by the backend from the page's og: tags, shown as a card with the page's icon (through the
// texture cache), and its title edited on the card; the second client shows the same card.
public class SmartUrlTests
{
    const string Page = "<html><head><meta property=\"og:title\" content=\"Team plan\"><meta property=\"og:image\" content=\"/icon.png\"></head></html>";

    [Fact]
    public void APastedLinkIsUnfurledShownAndRetitled()
    {
        Reset();
        var site = LoopbackServer.Start(context => Respond(context, context.Request.Url.AbsolutePath == "/icon.png" ? ("image/png", Png) : ("text/html", Encoding.UTF8.GetBytes(Page))));
        var alice = Join("alice");
        var bob = Join("bob");
        GUIUtility.systemCopyBuffer = site + "plan";
        var creating = alice.Get<SmartUrlFactory>().TryCreateFromInputField(new Float3(0, -500, 0), default).GetAwaiter();
        var field = UnityEngine.Object.FindObjectOfType<SmartUrlInputField>();
        Assert.Equal(site + "plan", field.InputField.text); // pasted from the clipboard
        Click((Button)Wiring.Get(field, "submitButton"));
        Until(() => creating.IsCompleted, "the link is created");
        Assert.True(creating.GetResult());

        Until(() => Title(alice) == "Team plan" && ((Image)Wiring.Get(Card(alice), "icon")).sprite?.texture.width == 4, "the card shows the page's title and icon");
        Until(() => Title(bob) == "Team plan", "bob sees the card");
        var card = Card(alice);
        var colours = ((Component)Wiring.Get(card.SmartUrlEditUI, "editEntityColorUI")).gameObject;
        Assert.False(colours.activeSelf); // its colour picker shows only while it is edited

        Click((Button)Wiring.Get(card, "editButton"));
        Assert.True(colours.activeSelf);
        var title = (EditSmartUrlContent)Wiring.Get(card.SmartUrlEditUI, "editTitleUI");
        Click((GameObject)Wiring.Get(title, "hoverContainer"));
        ((TMP_InputField)Wiring.Get(title, "inputField")).TypeText(" draft\n");
        Until(() => Title(bob) == "Team plan draft", "bob sees the new title");
    }

    static SmartUrlLink Card(WorldClient client) => client.Entities.OfType<SmartUrlEntity>().SingleOrDefault()?.GetComponentInChildren<SmartUrlLink>();
    static string Title(WorldClient client) => Card(client) is { } card ? ((TextMeshProUGUI)Wiring.Get(card, "title")).text : null;
}
