using System.Linq;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 11: a room made by RoomFactory (as RoomToolItem makes it), renamed and recoloured in its edit mode,
// joined and closed through its door, and deleted through its delete button and pop-up; the second client
// sees each change (RoomOperations raising RoomStateChanged for the remote close).
public class RoomTests
{
    [Fact]
    public void ARoomIsCreatedRenamedRecolouredClosedAndDeleted()
    {
        Reset();
        var alice = Join("alice");
        var bob = Join("bob");
        RoomBitModel.RoomState? changed = null;
        bob.Get<RoomOperations>().RoomStateChanged += (room, state) => changed = state;
        var made = (RoomEntity)AppSupport.Wait(alice.Get<RoomFactory>().Create(new Float3(2000, 0, 0), default));
        Assert.Equal(RoomBitModel.RoomType.Home, made.Bit.data.Type); // the first room a user makes is their home
        Until(() => bob.Entity(made.Bit) != null, "bob sees the room");
        var seen = bob.Entity(made.Bit);

        Click(made.GetComponentInChildren<RoomNameUI>());
        var name = made.GetComponentInChildren<EditRoomName>().GetComponentInChildren<TMP_InputField>();
        name.ActivateInputField(); // as clicking into it does
        name.TypeText("Den");
        var colours = made.GetComponentInChildren<EditRoomColorUI>();
        Click((Toggle)Wiring.Get(colours, "paletteToggle"));
        Click((Toggle)Wiring.Get(colours.GetComponentsInChildren<DesignColorPaletteToggle>().Single(t => t.name == "Green"), "toggle"));
        Click((Button)Wiring.Get(made.GetComponentInChildren<RoomEdit>(), "confirmButton"));
        Until(() => seen.Bit.data.Name == "Den" && seen.Bit.data.Color.AsColor() == new Color(0, 1, 0), "bob sees the new name and colour");

        var door = (Button)Wiring.Get(made.GetComponentInChildren<RoomDoorUI>(), "button");
        Click(door); // alice steps in
        Until(() => alice.Get<RoomOperations>().IsLocalUserInRoom(made.Bit.bitId), "alice is in the room");
        Click(door); // and closes it
        Until(() => seen.Bit.data.State == RoomBitModel.RoomState.Closed && changed == RoomBitModel.RoomState.Closed, "bob sees the room closed");

        alice.Get<RoomOperations>().SudoJoinRoom(alice.Store.BitCache.GetBits<RoomBitModel>().Single(r => r.data.Type == RoomBitModel.RoomType.Lobby).bitId);
        Click(made.GetComponentInChildren<RoomNameUI>());
        Click((Button)Wiring.Get(made.GetComponentInChildren<DeleteRoomUI>(), "deleteButton"));
        EngineLoop.RunFrame();
        var popUp = Object.FindObjectOfType<ActionablePopUp>();
        Click((Component)Wiring.Get(popUp, "primaryActionButton"));
        Until(() => !seen && !made, "the room is gone at both");
    }
}
