using System.Linq;
using JalroLix.Style;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 8: a sticky made by StickyFactory (as StickyToolItem makes it), then edited, recoloured and deleted
// through its entity, is stored in the backend, from which the second client fetches each change; both show
// the new colour on the sticky's background.
public class StickyTests
{
    [Fact]
    public void AStickyIsCreatedEditedRecolouredAndDeletedAndASecondClientSeesEachStep()
    {
        Reset();
        var alice = Join("alice");
        var bob = Join("bob");
        var sticky = (StickyEntity)AppSupport.Wait(alice.Get<StickyFactory>().Create(new Float3(100, 50, 0), default));
        Until(() => bob.Entities.OfType<StickyEntity>().Any(), "bob sees the sticky");
        var seen = bob.Entities.OfType<StickyEntity>().Single();

        sticky.BeginEditingText();
        sticky.GetComponentInChildren<TMP_InputField>().TypeText("Ship the Q3 roadmap by Friday");
        sticky.Selectable.Deselect();
        Until(() => seen.GetComponentInChildren<TMP_InputField>().text == "Ship the Q3 roadmap by Friday", "bob sees the text");

        sticky.Selectable.Select();
        var blue = sticky.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Blue");
        Click((Toggle)Wiring.Get(blue, "toggle"));
        Until(() => seen.Bit.data.Color.AsColor() == new Color(0, 0, 1), "bob gets the colour");
        Assert.Equal(new[] { new Color(0, 0, 1), new Color(0, 0, 1) }, new[] { sticky, seen }.Select(s => ((Stylable[])Wiring.Get(s, "stylables"))[0].GetComponent<Image>().color));

        Click((Button)Wiring.Get(sticky, "deleteButton"));
        Until(() => !seen && !sticky, "both stickies are gone");
        Assert.Empty(alice.Store.BitCache.GetBits<StickyBitModel>());
    }
}
