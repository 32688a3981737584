using System.Linq;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.UI;
using Tangle.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 8: a sticky made by StickyFactory (as StickyToolItem makes it), then edited, recoloured and deleted
// through its entity, is stored in the backend and seen by a second client.
public class StickyTests
{
    [Fact]
    public void AStickyIsCreatedEditedRecolouredAndDeletedAndASecondClientSeesEachStep()
    {
        WorldClient.Reset();
        var alice = WorldClient.Join("alice");
        var bob = WorldClient.Join("bob");
        var sticky = (StickyEntity)AppSupport.Wait(alice.Get<StickyFactory>().Create(new Float3(100, 50, 0), default));
        WorldClient.Until(() => bob.Entities.OfType<StickyEntity>().Any(), "bob sees the sticky");
        var seen = bob.Entities.OfType<StickyEntity>().Single();

        sticky.BeginEditingText();
        sticky.GetComponentInChildren<TMP_InputField>().TypeText("Call Bob");
        sticky.Selectable.Deselect();
        WorldClient.Until(() => seen.GetComponentInChildren<TMP_InputField>().text == "Call Bob", "bob sees the text");

        sticky.Selectable.Select();
        var blue = sticky.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Blue");
        WorldClient.Click((Toggle)Wiring.Get(blue, "toggle"));
        WorldClient.Until(() => seen.Bit.data.Color.AsColor() == new Color(0, 0, 1), "bob sees the colour");

        WorldClient.Click((Button)Wiring.Get(sticky, "deleteButton"));
        WorldClient.Until(() => !seen && !sticky, "both stickies are gone");
        Assert.Empty(alice.Store.BitCache.GetBits<StickyBitModel>());
    }
}
