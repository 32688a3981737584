using System.Linq;
using Tangle;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 12: a door click on a closed room with someone inside knocks (RoomOperations.TryJoinRoom ->
// MessageKnockService); the occupant's KnockToastController shows the knock with allow and deny, and the
// answer reaches the knocker: denied leaves them out with a toast, allowed takes them in.
public class KnockTests
{
    [Fact]
    public void AKnockOnAClosedRoomReachesTheOccupantWhoseAnswerReachesTheKnocker()
    {
        Reset();
        var alice = Join("alice");
        var bob = Join("bob");
        var room = (RoomEntity)AppSupport.Wait(alice.Get<RoomFactory>().Create(new Float3(2000, 0, 0), default));
        EngineLoop.RunFrame(); // the door starts listening
        Click(Door(room)); // alice steps in
        Until(() => alice.Get<RoomOperations>().IsLocalUserInRoom(room.Bit.bitId), "alice is in her room");
        Click(Door(room)); // and closes it
        Until(() => bob.Entity(room.Bit) is { } seen && seen.Bit.data.State == RoomBitModel.RoomState.Closed
            && bob.Get<RoomOperations>().GetUserPanelsInRoom(room.Bit.bitId).Length == 1, "bob sees the room closed with alice inside");
        var door = Door((RoomEntity)bob.Entity(room.Bit));

        Click(door);
        Until(() => alice.Toasts.OfType<ActionableToast>().Any(), "alice sees the knock");
        var knocking = Assert.IsType<DefaultToast>(Assert.Single(bob.Toasts));
        Click((Component)Wiring.Get(alice.Toasts.OfType<ActionableToast>().Single(), "secondaryActionButton")); // deny
        Until(() => !knocking.isActiveAndEnabled && bob.Toasts.Length == 1, "bob is told he is denied");
        Assert.False(bob.Get<RoomOperations>().IsLocalUserInRoom(room.Bit.bitId));

        Click(door);
        Until(() => alice.Toasts.OfType<ActionableToast>().Any(), "alice sees the second knock");
        Click((Component)Wiring.Get(alice.Toasts.OfType<ActionableToast>().Single(), "primaryActionButton")); // allow
        Until(() => bob.Get<RoomOperations>().IsLocalUserInRoom(room.Bit.bitId), "bob is let in");
    }

    static Button Door(RoomEntity room) => (Button)Wiring.Get(room.GetComponentInChildren<RoomDoorUI>(), "button");
}
