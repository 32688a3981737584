using System.Linq;
using Tangle;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 11 in the player's session (alice) with bob as a second client, with the mouse: a room made by RoomFactory (as
// RoomToolItem makes it), seen with the lobby after zooming out, is renamed and recoloured in its edit mode (its name
// clicked), joined and closed through its door (whose tooltip follows), and, once alice is back in the lobby through
// its door, deleted through its delete button and pop-up; bob sees each change (RoomOperations raising
// RoomStateChanged for the remote close).
public class RoomTests
{
    [Fact]
    public void ARoomIsCreatedRenamedRecolouredClosedAndDeleted()
    {
        AppHarness.Boot();
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob").Get<RoomOperations>();
        RoomBitModel.RoomState? changed = null;
        bob.RoomStateChanged += (room, state) => changed = state;
        var made = (RoomEntity)AppSupport.Wait(alice.Resolve<RoomFactory>().Create(new Float3(1500, 0, 0), default));
        Assert.Equal(RoomBitModel.RoomType.Home, made.Bit.data.Type); // the first room a user makes is their home
        RoomBitModel Seen() => bob.GetRoomByIDOrDefault(made.Bit.bitId)?.data;
        Frames.Until(() => Seen() != null, "bob sees the room");
        var zoomOut = (Button)Wiring.Get(AppHarness.InView<NavigationToolbar>(), "zoomOutButton");
        void Overview() { AppHarness.ClickAt(zoomOut); AppHarness.ClickAt(zoomOut); } // the lobby and the room in view

        Overview();
        AppHarness.ClickAt(made.GetComponentInChildren<RoomNameUI>());
        var name = made.GetComponentInChildren<EditRoomName>().GetComponentInChildren<TMP_InputField>();
        AppHarness.ClickAt(name);
        name.TypeText("Den");
        var colours = made.GetComponentInChildren<EditRoomColorUI>();
        AppHarness.ClickAt((Toggle)Wiring.Get(colours, "paletteToggle"));
        AppHarness.ClickAt((Toggle)Wiring.Get(colours.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Green"), "toggle"));
        AppHarness.ClickAt((Button)Wiring.Get(made.GetComponentInChildren<RoomEdit>(), "confirmButton"));
        Frames.Until(() => Seen().Name == "Den" && Seen().Color.AsColor() == new Color(0, 1, 0), "bob sees the new name and colour");

        var door = (Button)Wiring.Get(made.GetComponentInChildren<RoomDoorUI>(), "button");
        AppHarness.ClickAt(door); // alice steps in
        Frames.Until(() => made.IsLocalUserHere, "alice is in the room");
        AppHarness.PointAt(door); // the view follows her in
        ScreenSupport.ShowsTooltip("Close the door (<i><font-weight=300>L</i></font-weight>)"); // the door's tooltip names its key
        AppHarness.ClickAt(door); // and closes it
        Frames.Until(() => Seen().State == RoomBitModel.RoomState.Closed && changed == RoomBitModel.RoomState.Closed, "bob sees the room closed");
        ScreenSupport.ShowsTooltip("Open the door (<i><font-weight=300>L</i></font-weight>)");

        Overview();
        var lobby = alice.Resolve<EntityGroup>().OfType<RoomEntity>().Single(r => r.Bit.data.Type == RoomBitModel.RoomType.Lobby);
        AppHarness.ClickAt((Button)Wiring.Get(lobby.GetComponentInChildren<RoomDoorUI>(), "button")); // alice steps back into the lobby
        Frames.Until(() => lobby.IsLocalUserHere, "alice is in the lobby");
        Overview();
        AppHarness.ClickAt(made.GetComponentInChildren<RoomNameUI>());
        AppHarness.ClickAt((Button)Wiring.Get(made.GetComponentInChildren<DeleteRoomUI>(), "deleteButton"));
        ActionablePopUp popUp = null;
        Frames.Until(() => popUp = Object.FindObjectOfType<ActionablePopUp>(), "the pop-up asks");
        AppHarness.ClickAt((Component)Wiring.Get(popUp, "primaryActionButton"));
        Frames.Until(() => Seen() == null && !made, "the room is gone at both");
    }
}
