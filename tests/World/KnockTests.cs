using System.Linq;
using Tangle;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 12: alice, in the player's session, steps into her room and closes it with its door; bob, a second client,
// knocks (RoomOperations.TryJoinRoom -> MessageKnockService). Alice's KnockToastController shows the knock with
// allow and deny, and her answer reaches bob's knock.
public class KnockTests
{
    [Fact]
    public void AKnockOnAClosedRoomReachesTheOccupantWhoseAnswerReachesTheKnocker()
    {
        AppHarness.Boot();
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var room = (RoomEntity)AppSupport.Wait(alice.Resolve<RoomFactory>().Create(new Float3(2000, 0, 0), default));
        var door = (Button)Wiring.Get(room.GetComponentInChildren<RoomDoorUI>(), "button");
        EngineLoop.RunFrame(); // the door starts listening
        AppHarness.Click(door); // alice steps in
        Frames.Until(() => alice.Resolve<RoomOperations>().IsLocalUserInRoom(room.Bit.bitId), "alice is in her room");
        AppHarness.Click(door); // and closes it
        var rooms = bob.Get<RoomOperations>();
        Frames.Until(() => rooms.GetRoomByIDOrDefault(room.Bit.bitId)?.data.State == RoomBitModel.RoomState.Closed
            && rooms.GetUserPanelsInRoom(room.Bit.bitId).Length == 1, "bob sees the room closed with alice inside");

        Assert.Equal(KnockResponse.ResponseType.EntryDenied, Answer(rooms, room, "secondaryActionButton"));
        Assert.False(rooms.IsLocalUserInRoom(room.Bit.bitId));
        Assert.Equal(KnockResponse.ResponseType.EntryApproved, Answer(rooms, room, "primaryActionButton"));
    }

    // Bob knocks; alice answers with the knock toast's button; returns what bob's knock learns.
    static KnockResponse.ResponseType Answer(RoomOperations rooms, RoomEntity room, string button)
    {
        var knock = rooms.TryJoinRoom(room.Bit.bitId, default);
        Assert.Equal(RoomOperations.TryJoinRoomResult.ResultCode.KnockRequestBegan, knock.resultCode);
        ActionableToast Toast() => ((Component)AppHarness.Get<INotificationService>()).GetComponentsInChildren<ActionableToast>().FirstOrDefault(t => !t.Deactivated);
        Frames.Until(() => Toast() != null, "alice sees the knock");
        AppHarness.Click((Component)Wiring.Get(Toast(), button));
        return RealtimeClient.Await(knock.knockRequestProcess.KnockTask).responseType;
    }
}
