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

// Job 12 with the mouse: alice, in the player's session, zooms out to see her room, steps into it and closes it with
// its door; bob, a second client, knocks (RoomOperations.TryJoinRoom -> MessageKnockService). Alice's
// KnockToastController shows the knock with allow and deny, and her answer, clicked, reaches bob's knock.
public class KnockTests
{
    [Fact]
    public void AKnockOnAClosedRoomReachesTheOccupantWhoseAnswerReachesTheKnocker()
    {
        AppHarness.Boot();
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var room = (RoomEntity)AppSupport.Wait(alice.Resolve<RoomFactory>().Create(new Float3(1500, 0, 0), default));
        var door = (Button)Wiring.Get(room.GetComponentInChildren<RoomDoorUI>(), "button");
        var zoomOut = (Button)Wiring.Get(AppHarness.InView<NavigationToolbar>(), "zoomOutButton");
        AppHarness.ClickAt(zoomOut);
        AppHarness.ClickAt(zoomOut); // the room comes into view beside the lobby
        AppHarness.ClickAt(door); // alice steps in
        Frames.Until(() => alice.Resolve<RoomOperations>().IsLocalUserInRoom(room.Bit.bitId), "alice is in her room");
        AppHarness.ClickAt(door); // and closes it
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
        AppHarness.ClickAt((Component)Wiring.Get(Toast(), button));
        return RealtimeClient.Await(knock.knockRequestProcess.KnockTask).responseType;
    }
}
