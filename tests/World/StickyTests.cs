using System.Linq;
using JalroLix.Style;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 8 in the player's session (alice) with bob as a second client: a sticky made by StickyFactory (as StickyToolItem
// makes it) is clicked to select it and again to type into it, a click on the board ends the typing; selected again,
// the Green toggle of its colour editor recolours it and its delete button deletes it. Each change is stored in the
// backend, from which bob fetches it; alice's sticky shows the new colour on its background.
public class StickyTests
{
    [Fact]
    public void AStickyIsCreatedEditedRecolouredAndDeletedAndASecondClientSeesEachStep()
    {
        AppHarness.Boot();
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var sticky = (StickyEntity)AppSupport.Wait(alice.Resolve<StickyFactory>().Create(new Float3(100, 50, 0), default));
        var bits = bob.Get<PersistentDataStore>().BitCache;
        StickyBitModel Seen() => bits.GetBits<StickyBitModel>().SingleOrDefault()?.data;
        Frames.Until(() => Seen() != null, "bob sees the sticky");

        AppHarness.ClickAt(sticky); // selects it
        AppHarness.ClickAt(sticky); // and opens it for typing
        Frames.Until(() => sticky.IsEditingText, "it opens for typing");
        sticky.GetComponentInChildren<TMP_InputField>().TypeText("Ship the Q3 roadmap by Friday");
        ScreenSupport.Click(new Vector2(300, 900)); // the board, left of the lobby
        Frames.Until(() => Seen().Text == "Ship the Q3 roadmap by Friday", "bob sees the text");

        AppHarness.ClickAt(sticky);
        var green = sticky.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Green");
        AppHarness.ClickAt((Toggle)Wiring.Get(green, "toggle"));
        Frames.Until(() => Seen().Color.AsColor() == new Color(0, 1, 0), "bob gets the colour");
        Assert.Equal(new Color(0, 1, 0), ((Stylable[])Wiring.Get(sticky, "stylables"))[0].GetComponent<Image>().color);

        AppHarness.ClickAt((Button)Wiring.Get(sticky, "deleteButton"));
        Frames.Until(() => Seen() == null && !sticky, "the sticky is gone at both");
    }
}
