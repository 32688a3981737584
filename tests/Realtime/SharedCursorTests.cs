using Moq;
using Tangle;
using Tangle.App.Services.AudioFX;
using TangleDarkRiftCommon;
using Xunit;
using Zenject;

public class SharedCursorTests
{
    [Theory]
    [InlineData(NetworkFlavour.Normcore)]
    [InlineData(NetworkFlavour.DarkRift)]
    public void SecondClientsCursorAppearsMovesHidesAndLeaves(NetworkFlavour flavour)
    {
        RealtimeClient.Reset(flavour);
        var alice = RealtimeClient.Join("alice", flavour);
        var bob = RealtimeClient.Join("bob", flavour);
        var cursors = alice.Get<ICursorStatesProvider>();
        ICursorState Bobs() => cursors.CursorStates.TryGetValue(bob.User.userId, out var state) ? state : null;
        Frames.Until(() => Bobs() != null, "bob's cursor appears");

        var local = bob.Get<ICursorStatesProvider>().LocalCursorState;
        local.Position = new Float3(10, 20);
        local.IsVisible = true;
        Frames.Until(() => Bobs().IsVisible && Bobs().Position.Y == 20, "shown where bob put it");
        local.Position = new Float3(30, 40);
        Frames.Until(() => Bobs().Position.X == 30, "moves");
        local.IsVisible = false;
        Frames.Until(() => !Bobs().IsVisible, "hides");

        bob.Leave();
        Frames.Until(() => Bobs() == null, "leaves with bob");
    }

    [Fact]
    public void CursorSoundLetsGoOfTheLocalCursorWhenTheSessionEnds()
    {
        RealtimeClient.Reset();
        var alice = RealtimeClient.Create("alice");
        var fx = new Mock<IAudioFXService>();
        var listeners = new DiContainer(new[] { alice.Container });
        listeners.BindInstance(fx.Object);
        listeners.Instantiate<CursorAudio>();
        var cursor = alice.Connect().Get<ICursorStatesProvider>().LocalCursorState;
        cursor.IsVisible = true;
        Assert.Single(fx.Invocations);

        alice.Leave();
        cursor.IsVisible = false;
        Assert.Single(fx.Invocations);
    }
}
